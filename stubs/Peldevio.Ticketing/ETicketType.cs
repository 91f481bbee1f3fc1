// Stand-in for Peldevio.Ticketing.ETicketType of the maker's ticketing library, which no registry serves.
namespace Peldevio.Ticketing
{
    /// <summary>What a support ticket is about.</summary>
    public enum ETicketType
    {
        eProblem,
        eEnhancement
    }
}
