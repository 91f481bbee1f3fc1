// Stand-in web services: reads the seed data files in Data/.
using System;
using System.IO;

namespace WebServices
{
    /// <summary>The seed data of the stand-in services: the files in Data/ beside the program.</summary>
    public sealed class WebServicesData
    {
        private readonly string iFolder;

        public WebServicesData(string aFolder)
        {
            iFolder = aFolder ?? Path.Combine(AppContext.BaseDirectory, "Data");
        }

        /// <summary>The text of the data file with this name.</summary>
        public string ReadText(string aName)
        {
            return File.ReadAllText(Path.Combine(iFolder, aName));
        }
    }
}
