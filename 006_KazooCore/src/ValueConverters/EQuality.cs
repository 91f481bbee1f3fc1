/*
 * Quality levels from unknown through high; EQ_Unknown is zero, so it is the default value.
 */
namespace Kazoo.Core.ValueConverters
{
    public enum EQuality
    {
        EQ_Unknown,
        EQ_Low,
        EQ_Medium,
        EQ_High
    }
}
