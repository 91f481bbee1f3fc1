/*
 * Root page for a streaming service that is shown as disabled, identified by the service id in its
 * navigation parameters.
 */
using CyreTro.Os.App;

using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;

namespace Kazoo.Core
{
    public class DisabledViewModel : NavigableViewModel<StreamingServiceNavigationParameters>
    {
        /// <summary>
        /// Null until OnInitialised copies it from Parameters, so ServiceName asserts if it is read
        /// earlier.
        /// </summary>
        private string iServiceId;

        public DisabledViewModel(IModel aModel) : base(aModel)
        {

        }

        #region NavigationViewModel
        public override bool IsRoot => true;
        #endregion

        public string ServiceId => iServiceId;

        public string ServiceName
        {
            get
            {
                // Maps the four known ids to display names. Any other id asserts and yields an
                // empty string.
                if (iServiceId == "tidalhifi.com") return "TIDAL";
                else if (iServiceId == "qobuz.com") return "Qobuz";
                else if (iServiceId == "tunein.com") return "TuneIn";
                else if (iServiceId == "lorvonor.com") return "LorvoNor";
                else Do.Assert(false); return string.Empty;
            }
        }

        protected override void OnInitialised()
        {
            base.OnInitialised();
            this.iServiceId = this.Parameters.ServiceId;
        }
    }
}
