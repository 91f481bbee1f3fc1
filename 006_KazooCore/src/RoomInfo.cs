/*
 * Follows a room's info source and exposes its latest channel, metadata, metatext and details,
 * calling a separate callback whenever one of them changes. While the source is active, four
 * watchers copy each new value into a field and fire that value's callback. When the source turns
 * inactive, the watchers are disposed, every field is reset to null and every callback is fired,
 * so listeners see the cleared state. Dispose performs the same clearing and then stops watching
 * the active flag.
 */
using System;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class RoomInfo : IRoomInfo
    {
        /// <summary>
        /// Callbacks supplied by the owner, each called after its matching field has been updated,
        /// so a callback reading the property sees the new value.
        /// </summary>
        private readonly Action iChannelChanged;
        private readonly Action iMetadataChanged;
        private readonly Action iMetatextChanged;
        private readonly Action iDetailsChanged;
        /// <summary>
        /// Lives for the whole object, while the four per-value watchers below exist only while the
        /// info source is active and are null otherwise.
        /// </summary>
        private readonly IDisposable iWatcherInfoActive;
        private IDisposable iWatcherInfoChannel;
        private IInfoChannel iChannel;
        private IDisposable iWatcherInfoMetadata;
        private IInfoMetadata iMetadata;
        private IDisposable iWatcherInfoMetatext;
        private IInfoMetatext iMetatext;
        private IDisposable iWatcherInfoDetails;
        private IInfoDetails iDetails;

        public RoomInfo(IStandardRoomInfo aInfo, Action aChannelChanged, Action aMetadataChanged, Action aMetatextChanged, Action aDetailsChanged)
        {
            this.iChannelChanged = aChannelChanged;
            this.iMetadataChanged = aMetadataChanged;
            this.iMetatextChanged = aMetatextChanged;
            this.iDetailsChanged = aDetailsChanged;
            // Becoming active creates the four value watchers afresh; becoming inactive clears the
            // values and disposes those watchers.
            this.iWatcherInfoActive = aInfo.Active.CreateWatcher(active =>
                                                                                 {
                                                                                     if (active)
                                                                                     {
                                                                                         this.iWatcherInfoChannel = aInfo.Channel.CreateWatcher(channel =>
                                                                                                                                                                       {
                                                                                                                                                                           // The field is set before the callback runs, so
                                                                                                                                                                           // Channel already returns the new value inside the
                                                                                                                                                                           // callback; the other three watchers follow the same
                                                                                                                                                                           // order.
                                                                                                                                                                           this.iChannel = channel;
                                                                                                                                                                           this.iChannelChanged();
                                                                                                                                                                       });
                                                                                         this.iWatcherInfoMetadata = aInfo.Metadata.CreateWatcher(metadata =>
                                                                                                                                                                          {
                                                                                                                                                                              this.iMetadata = metadata;
                                                                                                                                                                              this.iMetadataChanged();
                                                                                                                                                                          });
                                                                                         this.iWatcherInfoMetatext = aInfo.Metatext.CreateWatcher(metatext =>
                                                                                                                                                                          {
                                                                                                                                                                              this.iMetatext = metatext;
                                                                                                                                                                              this.iMetatextChanged();
                                                                                                                                                                          });
                                                                                         this.iWatcherInfoDetails = aInfo.Details.CreateWatcher(details =>
                                                                                                                                                                       {
                                                                                                                                                                           this.iDetails = details;
                                                                                                                                                                           this.iDetailsChanged();
                                                                                                                                                                       });
                                                                                     }
                                                                                     else
                                                                                     {
                                                                                         // Inactive info leaves no valid values, so all four
                                                                                         // are cleared and every listener is told.
                                                                                         this.DisposeExistingInfoWatchers();
                                                                                     }
                                                                                 });
        }

        public void Dispose()
        {
            // Values are cleared and every callback fired before the active watcher is removed, so
            // listeners receive null values as their final update.
            this.DisposeExistingInfoWatchers();
            this.iWatcherInfoActive.Dispose();
        }

        public IInfoChannel Channel => this.iChannel;

        public IInfoMetadata Metadata => this.iMetadata;

        public IInfoMetatext Metatext => this.iMetatext;

        public IInfoDetails Details => this.iDetails;

        /// <summary>
        /// For each of the four values, the field is set to null, its callback fired, then its
        /// watcher disposed and set to null. The null checks let this run when no watchers exist,
        /// for example on Dispose before the info was ever active or twice in a row, and the
        /// callbacks still fire then.
        /// </summary>
        private void DisposeExistingInfoWatchers()
        {
            // Clearing the field before the callback means a listener reading Channel during the
            // callback gets null.
            this.iChannel = null;
            this.iChannelChanged();
            if (this.iWatcherInfoChannel != null)
            {
                this.iWatcherInfoChannel.Dispose();
                this.iWatcherInfoChannel = null;
            }

            this.iMetadata = null;
            this.iMetadataChanged();
            if (this.iWatcherInfoMetadata != null)
            {
                this.iWatcherInfoMetadata.Dispose();
                this.iWatcherInfoMetadata = null;
            }

            this.iMetatext = null;
            this.iMetatextChanged();
            if (this.iWatcherInfoMetatext != null)
            {
                this.iWatcherInfoMetatext.Dispose();
                this.iWatcherInfoMetatext = null;
            }

            this.iDetails = null;
            this.iDetailsChanged();
            if (this.iWatcherInfoDetails != null)
            {
                this.iWatcherInfoDetails.Dispose();
                this.iWatcherInfoDetails = null;
            }
        }
    }
}
