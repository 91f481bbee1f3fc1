/*
 * Holds per-install settings: an install id taken from a new GUID and fixed per instance, plus a
 * username, a password and a default-credentials flag for each of two services.
 */
using System;

using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class Settings
    {
        public Settings()
        {
            InstallId = Guid.NewGuid().ToString();
        }

        public string InstallId { get; private set; }

        public String TidalUsername { get; set; }
        public String TidalPassword { get; set; }
        public Boolean TidalDefaultCredentials { get; set; }

        public String QobuzUsername { get; set; }
        public String QobuzPassword { get; set; }
        public Boolean QobuzDefaultCredentials { get; set; }
    }
}
