/*
 * Adapts a media preset into a bindable item. Its display state is worked out from the preset's
 * Selected, Playing and Buffering flags on every read. Index adds one to the preset's index, so 0
 * shows as 1. Both Play and setting Selected start playback on the preset. The class itself raises
 * no change events and leaves that to subclasses through RaisePropertyChanged.
 */
using System;
using System.ComponentModel;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class MediaPresetItem : IMediaPresetItem, INotifyPropertyChanged
    {
        private readonly IMediaPreset iMediaPreset;

        public MediaPresetItem(IMediaPreset aMediaPreset)
        {
            iMediaPreset = aMediaPreset;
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

        public IMediaPreset MediaPreset
        {
            get
            {
                return iMediaPreset;
            }
        }

        public uint Index
        {
            get
            {
                return iMediaPreset.Index + 1;
            }
        }

        public bool Buffering
        {
            get
            {
                return iMediaPreset.Buffering;
            }
        }

        public bool LastSelected
        {
            get
            {
                // True only for a preset that is selected but neither playing nor buffering. For
                // example, Selected true, Playing false, Buffering false gives true, while any
                // buffering gives false.
                return iMediaPreset.Selected && !iMediaPreset.Playing && !iMediaPreset.Buffering;
            }
        }

        public bool IsActive
        {
            get
            {
                // True when any of the three flags is set, so it also covers every case where
                // LastSelected is true.
                return (iMediaPreset.Selected || iMediaPreset.Playing) || iMediaPreset.Buffering;
            }
        }

        public bool Playing
        {
            get
            {
                return iMediaPreset.Playing;
            }
        }

        public virtual bool Selected
        {
            get
            {
                return iMediaPreset.Selected;
            }

            set
            {
                // Assigning either true or false calls Play. Reading Selected afterwards returns
                // whatever the preset reports.
                iMediaPreset.Play();
            }
        }

        public void Play()
        {
            iMediaPreset.Play();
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
            RaisePropertyChanged(new PropertyChangedEventArgs(((System.Linq.Expressions.MemberExpression)aProperty.Body).Member.Name));
        }
    }
}
