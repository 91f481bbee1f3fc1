/*
 * Wraps a media datum with a position index and a favourite flag that lives only in memory.
 * Metadata and MediaDatum both return the same wrapped object, and Index is fixed at construction.
 * ToggleFavourite flips the flag and raises a Favourited change so bound views can refresh.
 * Dispose does no work here and only gives subclasses an override point.
 */
using System;
using System.ComponentModel;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class MediaDatumItem : IMediaDatumItem, INotifyPropertyChanged
    {
        private readonly IMediaDatum iMediaPreset;
        private bool iFavourited;

        public MediaDatumItem(IMediaDatum aMediaPreset, uint aIndex)
        {
            iMediaPreset = aMediaPreset;
            Index = aIndex;

            iFavourited = false;
            RaisePropertyChanged(new PropertyChangedEventArgs("Favourited"));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IMediaMetadata Metadata
        {
            get
            {
                return iMediaPreset;
            }
        }

        public IMediaDatum MediaDatum
        {
            get
            {
                return iMediaPreset;
            }
        }

        public uint Index
        {
            get;
            private set;
        }

        public bool Favourited
        {
            get
            {
                return iFavourited;
            }
        }

        public virtual bool CanFavourite
        {
            get
            {
                return true;
            }
        }

        public bool ToggleFavourite()
        {
            // The method returns the new state, so a fresh item returns true on its first call and
            // false on its second.
            iFavourited = !iFavourited;
            RaisePropertyChanged(new PropertyChangedEventArgs("Favourited"));

            return iFavourited;
        }

        protected void RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, args);
            }
        }

        protected void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> aProperty)
        {
            // The lambda, such as () => Favourited, must be a plain member access. Any other
            // expression body makes the cast throw InvalidCastException.
            RaisePropertyChanged(new PropertyChangedEventArgs(((System.Linq.Expressions.MemberExpression)aProperty.Body).Member.Name));
        }
    }
}
