/*
 * Builds the Qobuz tabbed view. Once initialised it loads tabs, which come from the "qobuz"
 * streaming service's tab list for the current UI language. Each tab's parameters are tagged with
 * the Qobuz endpoint and given an id under this view's id. Each tab then becomes a
 * MyMusicListViewModel.
 */
namespace Kazoo.Core
{
    using System.Collections.Generic;
    using System.Linq;

    using Kazoo.Core.Models;
    using Kazoo.Core.ViewModels.Types;

    using MvvmCross.Platform;

    using CyreTro.Os.App;

    public class QobuzViewModel : TabbedViewModelBase<NavigationParameters>
    {
        public QobuzViewModel(IModel aModel)
            : base(aModel)
        {
        }

        protected override void OnInitialised()
        {
            base.OnInitialised();
            this.LoadTabs();
        }

        protected override IEnumerable<ITabViewModel> OnCreateTabs()
        {
            var languages = new[] { Mvx.Resolve<ILocalisedTextProvider>().Language };

            var tabsParams = this.GetTabsFromStreamingService(
                "qobuz",
                languages,
                (title, tagid) => new MediaEndpointTabbedNavigationParameters { Title = title, TagId = tagid });

            Do.Assert(tabsParams != null, "Qobuz failed to provide Kazoo with tabs");

            foreach (var p in tabsParams)
            {
                p.MediaEndpointType = MediaEndpointType.Qobuz;
                p.MediaEndpointId = "qobuz";
                // Tab ids join the parent id and the tag, so parent "q" and tag "7" give "q.7".
                p.Id = $"{this.Parameters.Id}.{p.TagId}";
                p.ParentId = this.Parameters.Id;
            }

            IEnumerable<ITabViewModel> result = tabsParams.Select(p => new MyMusicListViewModel(this.Model) { Parameters = p });
            return result;
        }

        public override bool IsRoot => true;
    }
}
