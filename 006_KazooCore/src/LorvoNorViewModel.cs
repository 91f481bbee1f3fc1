/*
 * Builds the tabs of a root tabbed view from the categories that the service with endpoint id
 * "lorvonor" reports. Each category title and tag id becomes a navigation parameter object. That
 * object is rewritten so its id sits under this view's own id and wrapped in a music list view
 * model.
 */
using System.Collections.Generic;
using System.Linq;

using MvvmCross.Platform;

using CyreTro.Os.App;

using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;

using Enumerable = System.Linq.Enumerable;

namespace Kazoo.Core
{
    /// <summary>
    /// Root tabbed view whose tabs are the categories the lorvonor streaming service provides,
    /// each opened as a music list.
    /// </summary>
    public class LorvoNorViewModel
        : TabbedViewModelBase<NavigationParameters>
    {
        public LorvoNorViewModel(IModel aModel) : base(aModel)
        {
        }

        #region TabbedViewModelBase<NavigationParameters>
        protected override void OnInitialised()
        {
            // Base initialisation runs first. LoadTabs then follows, and OnCreateTabs reads
            // Parameters.Id.
            base.OnInitialised();
            LoadTabs();
        }

        protected override IEnumerable<ITabViewModel> OnCreateTabs()
        {
            // Categories are requested in the current UI language only.
            string[] languages = {Mvx.Resolve<ILocalisedTextProvider>().Language};
            var tabs = this.GetTabsFromStreamingService<MediaEndpointTabbedNavigationParameters>(
                "lorvonor",
                languages,
                (title, tagid) =>
                {
                    // Called once per category to turn its title and tag id into tab parameters.
                    return new MediaEndpointTabbedNavigationParameters
                    {
                        Title = title,
                        TagId = tagid,
                    };
                });
            Do.Assert(tabs != null, "LorvoNor failed to provide Kazoo with tabs");

            // Fix up tab ids to be correct under the context of this view model.
            foreach (var tab in tabs) {
                tab.MediaEndpointType = MediaEndpointType.LorvoNor;
                tab.MediaEndpointId = "lorvonor";
                // For example, a parent id "P" and tag id "7" give the tab id "P.7", with ParentId
                // set to "P".
                tab.Id = $"{Parameters.Id}.{tab.TagId}";
                tab.ParentId = Parameters.Id;
            }

            // Select is deferred, so each enumeration of the result creates new view models over
            // the same rewritten parameters.
            var result = Enumerable.Select(tabs, p => new MyMusicListViewModel(this.iModel) { Parameters = p });

            return result;
        }
        #endregion TabbedViewModelBase<NavigationParameters>

        #region NavigableViewModel
        public override bool IsRoot
        {
            get { return true; }
        }
        #endregion NavigableViewModel
    }
}
