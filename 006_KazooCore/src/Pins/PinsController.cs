/*
 * Decides whether media metadata may be pinned to a device slot or an account slot, and forwards
 * set, swap and delete requests to a pins manager. The constructor subscribes a watcher to the
 * manager's state, and each update overwrites the cached availability flags, region size,
 * supported modes and subscribed udn. The Can* checks read these cached fields, so their answers
 * follow the latest state the watcher delivered. Until the watcher first runs, pins count as
 * unavailable, so CanPin, CanPinToDevice and CanPinToAccount return false. Dispose ends the
 * subscription.
 */
using Kazoo.Core.ValueConverters;
using MvvmCross.Platform;
using CyreTro.Os.App;
using CyreTro.Os.App.Pins;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Kazoo.Core.Pins
{
    /// <summary>
    /// Implements a Pins Controller.
    /// </summary>
    internal class PinsController : IPinsController, IDisposable
    {
        /// <summary>
        /// The Pins Manager this controller uses
        /// </summary>
        private readonly IPinsManager manager;

        /// <summary>
        /// Supplies the Pins tag keys (Uri, Mode, Type) used to read metadata fields, and is shared
        /// with the title converter.
        /// </summary>
        private readonly ITagManager tagManager;

        private readonly PinTitleValueConverter titleConverter;
        private readonly MediaMetadataArtworkValueConverter artworkConverter;
        private bool pinsAvailable;

        /// <summary>
        /// When the feature toggle sets this, CheckCanPin accepts any mode instead of requiring it
        /// to be in supportedModes.
        /// </summary>
        private bool skipModesCheck;
        /// <summary>
        /// Account source pins are accepted only when the udn in their uri query equals this value.
        /// </summary>
        private string subscribedUdn;
        /// <summary>
        /// Indices below this count form the device region, and CanSwap treats higher indices as
        /// the account region.
        /// </summary>
        private uint devicePinMaxCount;
        private uint accountPinMaxCount;
        private bool accountPinsAvailable;

        private IDisposable storeSubscription;
        private IEnumerable<string> supportedModes;

        /// <summary>
        /// Initializes a new instance of the <see cref="PinsController"/> class.
        /// </summary>
        /// <param name="manager">The manager.</param>
        public PinsController(IPinsManager manager)
        {
            this.manager = manager;
            this.tagManager = new TagManager();
            this.titleConverter = new PinTitleValueConverter(tagManager);
            this.artworkConverter = new MediaMetadataArtworkValueConverter();
            this.skipModesCheck = Mvx.Resolve<FeatureToggles>().AllowAnyPinModes;
            this.pinsAvailable = false;
            this.devicePinMaxCount = 0;
            this.accountPinMaxCount = 0;
            this.accountPinsAvailable = false;
            // An empty set lets Contains work before the first state update arrives.
            this.supportedModes = new HashSet<string>();

            // Every state change refreshes the cached fields below, and the returned handle is
            // released in Dispose.
            this.storeSubscription = this.manager.State.CreateWatcher(state =>
            {
                this.pinsAvailable = state.Available;
                this.accountPinsAvailable = state.AccountPinsAvailable;
                this.devicePinMaxCount = state.CountState.DeviceMax;
                this.accountPinMaxCount = state.CountState.AccountMax;
                this.supportedModes = state.SupportedModes;
                this.subscribedUdn = state.SubscribedUdn;
            });
        }

        /// <inheritdoc cref="IPinsController" />
        public bool CanPin(IMediaMetadata metadata)
        {
            return this.CanPinToDevice(metadata) || this.CanPinToAccount(metadata);
        }

        /// <inheritdoc cref="IPinsController" />
        public bool CanPinToDevice(IMediaMetadata metadata)
        {
            return this.CheckCanPin(metadata);
        }

        /// <inheritdoc cref="IPinsController" />
        public bool CanPinToAccount(IMediaMetadata metadata)
        {
            // A source pin passes CheckCanPin only with a matching udn and is then excluded here,
            // so source pins can go to the device region only.
            return this.CheckCanPin(metadata) && this.accountPinsAvailable && !this.IsSourcePin(metadata);
        }

        /// <inheritdoc />
        public bool CanShuffle(IMediaMetadata metadataToPin)
        {
            if (metadataToPin == null)
            {
                return false;
            }

            // A missing Type tag yields null through the null-conditional, so the method returns
            // false instead of throwing.
            string type = metadataToPin[this.tagManager.Pins.Type]?.Value;

            if (type == null)
            {
                return false;
            }

            // The parse ignores case, and unrecognized strings or pin types not listed below fall
            // through to false.
            if (Enum.TryParse(type, true, out EPinType pinType))
            {
                switch (pinType)
                {
                    case EPinType.Internal:
                    case EPinType.Upnp:
                    case EPinType.InternetRadio:
                    case EPinType.Tidal:
                    case EPinType.Qobuz:
                        return true;
                }
            }

            return false;
        }

        /// <inheritdoc />
        public void SetPin(uint index, IMediaMetadata metadataToPin, bool shuffle)
        {
            // Mode and Type may come back null, but Uri is read without a null check, so the
            // metadata needs a Uri tag here.
            var mode = metadataToPin[this.tagManager.Pins.Mode]?.Value;
            var type = metadataToPin[this.tagManager.Pins.Type]?.Value;
            // Title and artwork are produced by value converters that receive the whole metadata,
            // and the description is always sent empty.
            string title = (string)this.titleConverter.Convert(metadataToPin, metadataToPin.GetType(), null, CultureInfo.CurrentCulture);
            string description = string.Empty;
            string uri = metadataToPin[this.tagManager.Pins.Uri].Value;
            string artwork = (string)this.artworkConverter.Convert(metadataToPin, metadataToPin.GetType(), null, CultureInfo.CurrentCulture);

            this.manager.SetPin(index, mode, type, uri, title, description, shuffle, artwork);
        }

        /// <inheritdoc />
        public bool CanSwap(PinSwapPayload payload)
        {
            // Item1's index sets the first region and Item2's the second. Example: with
            // devicePinMaxCount 6, swapping index 2 with index 8 takes the first branch, so
            // Item1's pin must be allowed in the account and Item2's in the device.
            bool toDeviceRegion = payload.Item1.Index < devicePinMaxCount;
            bool fromDeviceRegion = payload.Item2.Index < devicePinMaxCount;

            var item1HasPin = payload.Item1.Pin != null;
            var item2HasPin = payload.Item2.Pin != null;

            // check if atleast one item has pin; otherwise, nothing to do
            if (!item1HasPin && !item2HasPin)
            {
                return false;
            }

            // if item1 target is in account and item2 target is in device
            // or vice versa then the sources should match the device-account pin source compatibility
            if (toDeviceRegion && !fromDeviceRegion)
            {
                // take first item to account and second item (if pin is present) to device
                if (item1HasPin && !this.CanPinToAccount(payload.Item1.Pin))
                {
                    return false;
                }
                if (item2HasPin && !this.CanPinToDevice(payload.Item2.Pin))
                {
                    return false;
                }
            }
            else if (!toDeviceRegion && fromDeviceRegion)
            {
                // take first item to device and second item (if pin is present) to account
                if (item1HasPin && !this.CanPinToDevice(payload.Item1.Pin))
                {
                    return false;
                }
                if (item2HasPin && !this.CanPinToAccount(payload.Item2.Pin))
                {
                    return false;
                }
            }

            // Swaps within a single region skip the compatibility checks and are allowed whenever
            // at least one slot holds a pin.
            return true;
        }

        /// <inheritdoc />
        public void Swap(PinSwapPayload payload)
        {
            // retrieve pins and check for null (empty slot)
            uint pin1Id = 0;
            uint pin2Id = 0;
            uint index1 = (uint)payload.Item1.Index;
            uint index2 = (uint)payload.Item2.Index;

            // An empty slot sends id 0 to the manager. Otherwise the identifier string is parsed
            // as unsigned, and uint.Parse throws if it is not numeric.
            if (payload.Item1.Pin != null)
            {
                pin1Id = uint.Parse(payload.Item1.Pin.CreateIdentifier().Id);
            }

            if (payload.Item2.Pin != null)
            {
                pin2Id = uint.Parse(payload.Item2.Pin.CreateIdentifier().Id);
            }

            this.manager.SwapPins(index1, pin1Id, index2, pin2Id);
        }

        /// <inheritdoc />
        public void DeletePins(IEnumerable<IMediaPreset> pinsToDelete)
        {
            // Null entries are skipped, and each remaining pin is deleted through a separate
            // manager call using its parsed numeric id.
            foreach (var pin in pinsToDelete.Where(x => x != null))
            {
                uint pinId = uint.Parse(pin.CreateIdentifier().Id);

                this.manager.DeletePin(pinId);
            }
        }

        private bool CheckCanPin(IMediaMetadata metadata)
        {
            // Requires pins to be available, a non-empty Uri, a Mode tag, and that mode listed in
            // supportedModes unless the toggle skips the check.
            var canPin = this.pinsAvailable
                         && metadata != null
                         && metadata[this.tagManager.Pins.Uri] != null
                         && !string.IsNullOrEmpty(metadata[this.tagManager.Pins.Uri].Value)
                         && metadata[this.tagManager.Pins.Mode] != null
                         && (this.skipModesCheck
                             || this.supportedModes.Contains(metadata[this.tagManager.Pins.Mode].Value));

            if (canPin)
            {
                // A uri starting with the source mode string marks a source pin, which needs the
                // additional udn check below.
                bool pinToAccount = this.IsSourcePin(metadata);
                
                if (pinToAccount)
                {
                    // if we're trying to pin to account; we'll need to check udn match against subscribed udn
                    string uri = metadata[this.tagManager.Pins.Uri].Value;

                    // Uri.Query returns the query with its leading '?', which the trim removes.
                    // new Uri throws UriFormatException if the uri is not absolute.
                    string queryString = new Uri(uri).Query.Trim(' ', '?');
                    var queryValues = Lri.ParseQuery(queryString);

                    if (queryValues.ContainsKey("udn"))
                    {
                        string udn = queryValues["udn"];
                        return udn == this.subscribedUdn;
                    }

                    // A source pin whose query carries no udn key is rejected.
                    return false;
                }
            }

            // fallback on boolean already determined
            return canPin;
        }

        private bool IsSourcePin(IMediaMetadata metadata)
        {
            // A missing Uri tag is treated as an empty string, so the prefix test needs no null
            // check.
            var uri = metadata[this.tagManager.Pins.Uri]?.Value ?? string.Empty;

            // The comparison is ordinal, so it is case-sensitive.
            return uri.StartsWith(EPinMode.CyreTroSource.ToModeString(), StringComparison.Ordinal);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the specified disposing.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c> disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Nulling the field after disposing makes a second Dispose call a no-op through
                // the null-conditional.
                storeSubscription?.Dispose();
                storeSubscription = null;
            }
        }
    }
}
