/*
 * Holds event args carrying an Int32 seek position, and the fullscreen now-playing view model,
 * which adds favourite state and commands on top of the shared now-playing data. CanFavourite and
 * IsFavourited are computed on each read from the current Metadata and the favourites manager.
 * Both are raised again whenever the base reports a metadata change or the manager raises its
 * change event. The handler is attached in the constructor and detached in Dispose.
 */
using System;
using System.Windows.Input;

using MvvmCross.Core.ViewModels;

using Kazoo.Core;
using Kazoo.Core.Models;

namespace Kazoo.Core
{
    public class SeekedEventArgs : EventArgs
    {
        public Int32 SeekedValue { get; private set; }
        /// <summary>
        /// The private parameterless constructor means callers must supply a seek value.
        /// </summary>
        private SeekedEventArgs()
        {
        }
        public SeekedEventArgs(Int32 aSeekedValue)
        {
            this.SeekedValue = aSeekedValue;
        }
    }

    public class NowPlayingFullscreenViewModel : NowPlayingViewModel
    {
        public NowPlayingFullscreenViewModel(IModel aModel)
            : base(aModel)
        {
            // The handler subscription is undone in Dispose below.
            this.iModel.FavouritesManager.EventFavouritesChanged += FavouritesChanged;
        }

        private bool disposed = false;

        protected override void Dispose(Boolean disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (!this.disposed)
                {
                    this.disposed = true;
                    this.iModel.FavouritesManager.EventFavouritesChanged -= FavouritesChanged;
                }
            }
        }

        public Boolean CanFavourite
        {
            get
            {
                // Metadata that is missing or disabled gives false without asking the manager.
                return this.Metadata != null && this.Metadata.Enabled && this.iModel.FavouritesManager.CanFavourite(this.Metadata.Metadata);
            }
        }

        public Boolean IsFavourited
        {
            get
            {
                return this.Metadata != null &&  this.Metadata.Enabled && this.iModel.FavouritesManager.IsFavourited(this.Metadata.Metadata);
            }
        }

        public ICommand CommandFavourite
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (this.Metadata != null && this.Metadata.Enabled)
                    {
                        // Passes an empty completion callback, so nothing here refreshes bindings
                        // directly; only FavouritesChanged or a metadata change raises the
                        // properties again.
                        this.iModel.FavouritesManager.SetFavourited(this.Metadata.Metadata, true, () => { });
                    }
                });
            }
        }

        public ICommand CommandUnFavourite
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (this.Metadata != null && this.Metadata.Enabled)
                    {
                        this.iModel.FavouritesManager.SetFavourited(this.Metadata.Metadata, false, () => { });
                    }
                });
            }
        }

        public ICommand CommandToggleFavourited
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (this.Metadata != null && this.Metadata.Enabled)
                    {
                        // The current state is read at execution time: if the item is favourited
                        // the command unfavourites it, otherwise it favourites it.
                        var favourite = !this.IsFavourited;
                        this.iModel.FavouritesManager.SetFavourited(this.Metadata.Metadata, favourite, () => { });
                    }
                });
            }
        }

        /// <summary>
        /// The base calls this hook from its metadata callback before it raises Metadata itself.
        /// </summary>
        protected override void OnMetadataChanged()
        {
            this.RaisePropertyChanged(() => this.CanFavourite);
            this.RaisePropertyChanged(() => this.IsFavourited);
        }

        /// <summary>
        /// Reuses the metadata hook, so a favourites change refreshes both derived properties.
        /// </summary>
        private void FavouritesChanged(Object sender, EventArgs e)
        {
            this.OnMetadataChanged();
        }

        public override bool IsRoot
        {
            get
            {
                return false;
            }
        }

    }
}
