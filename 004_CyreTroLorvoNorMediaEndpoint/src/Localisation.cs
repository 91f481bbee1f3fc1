/*
 * Provides an ILocalisation instance that has no members or state of its own.
 */
namespace CyreTro.LorvoNor.MediaEndpoint
{
    public class Localisation : ILocalisation
    {
        public Localisation()
        {
        }
    }
}
