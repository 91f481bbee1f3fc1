/*
 * Bundles an untyped insertion anchor with a list of selected uint values; both are stored as
 * given and stay settable afterwards.
 */
using System.Collections.Generic;

namespace Kazoo.Core.Playlists
{
    public class ReorderMap
    {
        public ReorderMap(object aInsertAfter, IList<uint> aSelected)
        {
            InsertAfter = aInsertAfter;
            Selected = aSelected;
        }

        public object InsertAfter { get; set; }

        public IList<uint> Selected { get; set; }
    }
}
