using System;
using System.IO;
using CyreTro.Xen;

namespace Kazoo.Tests
{
    /// <summary>
    /// A fresh folder under the system temp folder, deleted on dispose; as an IEnvironment it is
    /// the app's user data folder.
    /// </summary>
    public sealed class TempFolder : IEnvironment, IDisposable
    {
        public TempFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "kazoo-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string AppPath => Path;

        public string UserDataPath => Path;

        public void Dispose()
        {
            try
            {
                Directory.Delete(Path, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
