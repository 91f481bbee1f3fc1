/*
 * Shows a screen for a streaming service that is not supported. The service id comes from the
 * navigation parameters when the view model is initialised. The service name and supported
 * firmware are looked up from that id by helper methods each time they are read, so they give
 * results for the id only after OnInitialised has run.
 */
using MvvmCross.Platform;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.TuneIn.MediaEndpoint;
using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;

namespace Kazoo.Core
{
    public class UnsupportedViewModel : NavigableViewModel<StreamingServiceNavigationParameters>
    {
        private string iServiceId;

        public UnsupportedViewModel(IModel aModel)
            : base(aModel)
        {
        }

        public override bool IsRoot
        {
            get
            {
                // Reports this screen as a navigation root.
                return true;
            }
        }
        public string ServiceId
        {
            get
            {
                return iServiceId;
            }
        }
        public string ServiceName
        {
            get
            {
                return StreamingService.StreamingServiceHelpers.GetServiceNameFromId(iServiceId);
            }
        }

        public string SupportedFirmware
        {
            get
            {
                return StreamingService.StreamingServiceHelpers.GetSupportedFirmwareForServiceId(iServiceId);
            }
        }

        protected override void OnInitialised()
        {
            base.OnInitialised();
            // The base initialisation runs first, then the id is copied from the parameters it has
            // made available.
            iServiceId = Parameters.ServiceId;
        }
    }
}
