using CyreTro.Os.App;

namespace garviZo
{
    /// <summary>
    /// The result of a contact with the service: the callback link to show, an optional banner
    /// link, and whether the contact was forced.
    /// </summary>
    public class Job
    {
        /// <summary>
        /// Shared instance with a null link, published whenever there is nothing to show.
        /// </summary>
        public static readonly Job Empty = new Job();

        private readonly string iUrl;
        private readonly string iBannerUrl;
        private readonly bool iForcedContact;

        /// <summary>
        ///     Default Constructor.
        /// </summary>
        protected Job()
        {
            this.iUrl = null;
            this.iBannerUrl = null;
            this.iForcedContact = false;
        }

        /// <summary>
        ///     Constructor with url parameters.
        /// </summary>
        /// <param name="aUrl"></param>
        /// <param name="aBannerUrl"></param>
        public Job(string aUrl, string aBannerUrl)
        {
            // This overload is used by the streaming partner's variant, which has a banner but
            // never forces contact.
            this.iUrl = aUrl;
            this.iBannerUrl = aBannerUrl;
            this.iForcedContact = false;
        }

        /// <summary>
        ///     Constructor with url parameter and forced contact parameter.
        /// </summary>
        /// <param name="aUrl"></param>
        /// <param name="aForcedContact"></param>
        public Job(string aUrl, bool aForcedContact)
        {
            // This overload is used by the main registration, which carries the forced flag but
            // has no banner.
            this.iUrl = aUrl;
            this.iBannerUrl = null;
            this.iForcedContact = aForcedContact;
        }

        public string Url
        {
            get { return iUrl; }
        }

        public string BannerUrl
        {
            get { return iBannerUrl; }
        }

        public bool ForcedContact
        {
            get { return iForcedContact; }
        }
    }
}
