using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// Tests that announce stand-in players: every control point device list in the process sees
    /// them, and one of them also boots the core, so the collection runs with no other test
    /// beside it (neither the "Mvx" tests nor any other).
    /// </summary>
    [CollectionDefinition("Players", DisableParallelization = true)]
    public class PlayersCollection
    {
    }
}
