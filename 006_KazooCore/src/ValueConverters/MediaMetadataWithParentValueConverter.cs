/*
 * Wraps a virtual snapshot of media items so each element is exposed as a MediaDatumWithParent.
 * Each wrapper also carries the converter parameter as its parent and its own position in the
 * list. Id, type, tag lookup and enumeration still come from the wrapped item.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using MvvmCross.Core.ViewModels;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class MediaMetadataWithParentValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IList<IMediaDatum>, IList<MediaDatumWithParent>>
    {
        protected override IList<MediaDatumWithParent> Convert(IList<IMediaDatum> value, Type targetType, object parameter, CultureInfo culture)
        {
            // The input must be a VirtualSnapshot for the cast. The factory receives each item
            // with its index and pairs them with the parent taken from the converter parameter.
            var augmentedList = new VirtualListAdapter<MediaDatumWithParent, IMediaDatum>
                (
                    (VirtualSnapshot<IMediaDatum>)value,
                    (x, index, item) => new MediaDatumWithParent(item, (IMediaDatum)parameter, index)
                );
            return augmentedList;
        }
    }

    /// <summary>
    /// Decorator over an IMediaDatum. Parent and Index are fixed at construction; every other
    /// member reads through to the wrapped datum.
    /// </summary>
    public class MediaDatumWithParent : IMediaDatum
    {
        private readonly IMediaDatum iMediaDatum;
        
        public MediaDatumWithParent(IMediaDatum aMediaDatum, IMediaDatum aParent, int aIndex)
        {
            iMediaDatum = aMediaDatum;
            Parent = aParent;
            Index = aIndex;
        }

        public IMediaDatum Parent { get; private set; }
        public int Index { get; private set; }
        public string Id { get { return iMediaDatum.Id; } }
        public IEnumerable<ITag> Type { get { return iMediaDatum.Type; } }

        public IMediaValue this[ITag index]
        {
            get { return iMediaDatum[index]; }
        }

        /// <summary>
        /// Enumerating yields the wrapped datum's tag/value pairs unchanged; Parent and Index are
        /// not included.
        /// </summary>
        public IEnumerator<KeyValuePair<ITag, IMediaValue>> GetEnumerator()
        {
            return iMediaDatum.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return iMediaDatum.GetEnumerator();
        }
    }
}
