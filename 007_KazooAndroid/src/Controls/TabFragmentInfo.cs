/*
 * Describes one pager tab: the base fragment info takes the tab's view model and the tab's
 * parameter Id. This class also carries the navigation request that the adapter serializes into
 * the fragment.
 */
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V4;
using Kazoo.Core.ViewModels.Types;

namespace KazooAndroid.Controls
{
    public class TabFragmentInfo : MvxViewPagerFragmentInfo
    {
        public MvxViewModelRequest ViewModelRequest { get; set; }

        public TabFragmentInfo(ITabViewModel aTab, System.Type aViewType, MvxViewModelRequest aRequest)
            : base(TabName(aTab), aTab.Parameters.Id, aViewType, aTab, null)
        {
            ViewModelRequest = aRequest;
        }

        /// <summary>
        /// Media endpoint tabs show their count after the title, so a tab titled "Music" with Count
        /// 12 reads "Music (12)". Other tabs show only the title.
        /// </summary>
        private static string TabName(ITabViewModel aTab)
        {
            if (aTab is IMediaEndpointTabViewModel endpointTab)
            {
                return $"{aTab.Title} ({endpointTab.Count})";
            }
            else
            {
                return aTab.Title;
            }
        }
    }
}
