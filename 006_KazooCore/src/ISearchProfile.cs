/*
 * Describes search behaviour for one endpoint: whether a wildcard is appended and whether the
 * profile is available. It also lists the result tabs, each with a title, a tag and a simple-view
 * hint.
 */
using System.Collections.Generic;
using MvvmCross.Core.ViewModels;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public interface ISearchProfile
    {
        bool AppendWildcard { get; }
        bool Available { get; }
        string EndpointId { get; }
        IEnumerable<ISearchTabProfile> Tabs { get; }
    }

    public interface ISearchTabProfile
    {
        string Title { get; }
        ITag Tag { get; }
        bool PresentationHintSimpleView { get; }
    }
}
