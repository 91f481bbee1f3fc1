/*
 * Checks that Settings keeps values in settings.json under a temporary folder and that a second
 * Settings on the same folder reads them back, including typed lists. It also checks that
 * SecureSettings, wrapped around a Settings, stores an encrypted value there and returns it
 * decrypted when given the same key pair. Each test writes with one Settings and reads with a
 * fresh one, so the values that come back are the ones read from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using CyreTro.Xen.Storage;
using evtaFen;
using MediaServerSetting = Kazoo.Core.MediaServerSetting;
using meldaTo;
using Xunit;

namespace Kazoo.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Makes a fresh 2048-bit RSA key pair for each instance and keeps only its PEM text: the
        /// public key as SubjectPublicKeyInfo and the private key as PKCS#8. The RSA object is
        /// disposed once both strings are exported.
        /// </summary>
        private sealed class KeyPair : IKeyPair
        {
            public KeyPair()
            {
                using (RSA rsa = RSA.Create(2048))
                {
                    PublicKey = rsa.ExportSubjectPublicKeyInfoPem();
                    PrivateKey = rsa.ExportPkcs8PrivateKeyPem();
                }
            }

            public string PublicKey { get; }
            public string PrivateKey { get; }
        }

        /// <summary>
        /// Rereads the file every 20 ms, up to 500 times (about 10 seconds), until it holds the
        /// expected text. It returns the last text read even if that text never appears, so the
        /// caller's assertion reports the failure.
        /// </summary>
        private static string ReadWhenWritten(string aPath, string aExpected)
        {
            string text = File.ReadAllText(aPath);
            for (int i = 0; i < 500 && !text.Contains(aExpected); i++)
            {
                Thread.Sleep(20);
                text = File.ReadAllText(aPath);
            }
            return text;
        }

        [Fact]
        public void ValuesAreWrittenOnceTheChangesGoQuietAndANewSettingsReadsThemBack()
        {
            using (var temp = new TempFolder())
            {
                var fileSystem = new FileSystem(temp);
                var settings = new Settings(fileSystem, new Log(), 500);
                string path = Path.Combine(temp.Path, "settings.json");

                settings.AddOrUpdateValue("Volume", 42);
                settings.AddOrUpdateValue("Room", "Kitchen");
                // The file already exists and is still empty right after the two updates, so
                // nothing has been written yet at this point.
                Assert.Equal(string.Empty, File.ReadAllText(path));

                // Waits for the deferred write to land before a second Settings reads the same
                // folder.
                Assert.Contains("Kitchen", ReadWhenWritten(path, "Kitchen"));
                // Built without the extra argument, this second instance sees only what the first
                // wrote to disk. A key that was never set, such as "Missing", gives back the
                // supplied default.
                var reread = new Settings(fileSystem, new Log());
                Assert.Equal(42, reread.GetValueOrDefault("Volume", 0));
                Assert.Equal("Kitchen", reread.GetValueOrDefault("Room", string.Empty));
                Assert.Equal("none", reread.GetValueOrDefault("Missing", "none"));
                settings.Dispose();
                reread.Dispose();
            }
        }

        [Fact]
        public void SavedListsAreReadBackAsTheirTypeByANewSettings()
        {
            using (var temp = new TempFolder())
            {
                var fileSystem = new FileSystem(temp);
                // The lists are read back only after this first Settings has been disposed.
                using (var settings = new Settings(fileSystem, new Log()))
                {
                    settings.AddOrUpdateValue("SelectedMediaServers", new List<MediaServerSetting> { new MediaServerSetting { Id = "s1", Name = "One", Selected = false } });
                    settings.AddOrUpdateValue("AcknowledgedNewsCampaigns", new List<uint> { 7, 9 });
                }

                using (var settings = new Settings(fileSystem, new Log()))
                {
                    // The type argument says what to read the stored value as. Assert.Single also
                    // checks that exactly one server came back.
                    MediaServerSetting server = Assert.Single(settings.GetValueOrDefault<List<MediaServerSetting>>("SelectedMediaServers", null));
                    Assert.Equal(("s1", "One", false), (server.Id, server.Name, server.Selected));
                    Assert.Equal(new uint[] { 7, 9 }, settings.GetValueOrDefault<List<uint>>("AcknowledgedNewsCampaigns", null));
                }
            }
        }

        [Fact]
        public void SecureSettingsKeepAValueEncryptedOnDiskAndGiveItBackDecrypted()
        {
            using (var temp = new TempFolder())
            {
                var fileSystem = new FileSystem(temp);
                // A single completed task holds one key pair for both SecureSettings instances, so
                // the second can decrypt what the first encrypted.
                Task<IKeyPair> keyPair = Task.FromResult<IKeyPair>(new KeyPair());
                using (var settings = new Settings(fileSystem, new Log()))
                {
                    new SecureSettings(settings, keyPair).AddOrUpdateValueEncrypted("qobuzPassword", "open sesame");
                }

                // The plain password must not appear anywhere in the stored text.
                Assert.DoesNotContain("open sesame", File.ReadAllText(Path.Combine(temp.Path, "settings.json")));
                using (var settings = new Settings(fileSystem, new Log()))
                {
                    var secure = new SecureSettings(settings, keyPair);
                    Assert.Equal("open sesame", secure.GetValueOrDefaultDecrypted("qobuzPassword", string.Empty));
                    // A key that was never stored gives back the default instead of a decrypted
                    // value.
                    Assert.Equal("unset", secure.GetValueOrDefaultDecrypted("tidalPassword", "unset"));
                }
            }
        }
    }
}
