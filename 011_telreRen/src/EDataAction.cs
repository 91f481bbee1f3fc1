/*
 * Kinds of change a data command can apply: create, update, delete, move.
 */
namespace telreRen
{
    public enum EDataAction
    {
        Create,
        Update,
        Delete,
        Move
    }
}
