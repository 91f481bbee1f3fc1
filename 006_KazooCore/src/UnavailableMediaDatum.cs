/*
 * A media datum labelled "Unavailable", shared lazily through a settable static Instance; the
 * internal constructor also sets the title tag to "Unavailable".
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;

using System.Net.Http;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class UnavailableMediaDatum : MediaDatum
    {
        private UnavailableMediaDatum()
            : base("Unavailable")
        {
        }

        internal UnavailableMediaDatum(ITagManager aTagManager)
            : this()
        {
            Add(aTagManager.Audio.Title, "Unavailable");
        }

        static private IMediaDatum iInstance;
        static public IMediaDatum Instance
        {
            get
            {
                // The lazy default has no title tag. Setting Instance replaces it, and setting
                // null makes the next get build a new one.
                if (iInstance == null)
                {
                    iInstance = new UnavailableMediaDatum();
                }
                return iInstance;
            }

            set
            {
                iInstance = value;
            }
        }

 
    }
}
