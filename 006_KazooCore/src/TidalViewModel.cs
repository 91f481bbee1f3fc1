/*
 * Builds the Tidal section's tabs. On initialisation it loads the tabs the streaming service
 * provides for the "tidal" id in the current UI language, stamps each with Tidal endpoint details
 * and a child id, and wraps each in a MyMusicListViewModel. IsRoot marks this as a top-level
 * section.
 */
using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Platform;
using CyreTro.Os.App;
using System.Collections.Generic;
using System.Linq;

namespace Kazoo.Core
{
    public class TidalViewModel : TabbedViewModelBase<NavigationParameters>
    {
        public TidalViewModel(IModel aModel)
            : base(aModel)
        {
            
        }

        protected override void OnInitialised()
        {
            base.OnInitialised();
            LoadTabs();
        }

        protected override IEnumerable<ITabViewModel> OnCreateTabs()
        {
            var lLanguages = new[]
                {
                    Mvx.Resolve<ILocalisedTextProvider>().Language
                };

            var lTabs = GetTabsFromStreamingService<MediaEndpointTabbedNavigationParameters>("tidal", lLanguages, (title, tagid) =>
                    new MediaEndpointTabbedNavigationParameters
                        {
                            Title = title,
                            TagId = tagid
                        });

            Do.Assert(lTabs != null, "Tidal failed to provide Kazoo with tabs");

            foreach (var lTab in lTabs)
            {
                lTab.MediaEndpointType = MediaEndpointType.Tidal;
                lTab.MediaEndpointId = @"tidal";
                // The child id joins the parent id and the tag with a dot, so parent "p" and tag
                // "t" give "p.t".
                lTab.Id = string.Format("{0}.{1}", Parameters.Id, lTab.TagId);
                lTab.ParentId = Parameters.Id;
            }

            // Deferred query: a new MyMusicListViewModel is created for each tab every time the
            // result is enumerated.
            var lViewModels = from p in lTabs
                              select new MyMusicListViewModel(iModel)
                              {
                                  Parameters = p
                              };
            return lViewModels;
        }

        public override bool IsRoot
        {
            get
            {
                return true;
            }
        }
    }
}
