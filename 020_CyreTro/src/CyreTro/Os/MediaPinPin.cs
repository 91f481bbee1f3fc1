/*
 * Turns pin records into playable media presets, and defines the base service that tracks pin
 * counts and limits. A Pin is built from JSON through its marked constructor and then exposed
 * read-only as an IPin. MediaPresetPin copies an IPin's fields into tags and, when played, passes
 * the pin's id back to the ServicePins it was given. ServicePins keeps watchable counts and flags
 * on the device network and splits an id list into device and account slots at DeviceMax. The
 * invoke, set, delete and swap operations are left to subclasses.
 */
using Newtonsoft.Json;
using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyreTro.Os
{
	public class Pin : IPin
	{

		/// <summary>
		/// Json.NET calls this constructor when deserializing, matching parameters to JSON
		/// properties by name; the setters are private, so the values stay fixed afterwards.
		/// </summary>
		[JsonConstructor]
		public Pin(
			uint id,
			string mode,
			string type,
			Uri uri,
			string title,
			string description,
			bool shuffle,
			Uri artworkUri,
			DateTime created,
			DateTime modified,
			uint sequence)
		{
			Id = id;
			Mode = mode;
			Type = type;
			Uri = uri;
			Title = title;
			Description = description;
			Shuffle = shuffle;
			ArtworkUri = artworkUri;
			Created = created;
			Modified = modified;
			Sequence = sequence;
		}

		public uint Id { get; private set; }
		public string Mode { get; private set; }
		public string Type { get; private set; }
		public Uri Uri { get; private set; }
		public string Title { get; private set; }
		public string Description { get; private set; }
		public bool Shuffle { get; private set; }
		public Uri ArtworkUri { get; private set; }
		public DateTime Created { get; private set; }
		public DateTime Modified { get; private set; }
		public uint Sequence { get; private set; }
	}

	internal class MediaPresetPinIdentifier : IMediaPresetIdentifier
	{
		public MediaPresetPinIdentifier(uint id)
		{
			// The id is kept as its decimal string, so pin id 42 gives the identifier "42".
			Id = id.ToString();
		}

		public string Id { get; private set; }
	}

	internal class MediaPresetPin : MediaPreset
	{
		private readonly IWatchableThread thread;
		private readonly IPin pin;
		private readonly ServicePins pins;

		public MediaPresetPin(
			IWatchableThread thread,
			uint index,
			IPin pin,
			ServicePins pins)
		{
			Index = index;
			this.thread = thread;
			this.pin = pin;
			this.pins = pins;

			// Title and description are tagged only when they hold non-whitespace text, and
			// artwork and URI only when non-null; mode, type and shuffle are tagged every time.
			var tm = new TagManager();

			if (!string.IsNullOrWhiteSpace(pin.Title))
				Add(tm.Audio.Title, pin.Title, false);

			if (!string.IsNullOrWhiteSpace(pin.Description))
				Add(tm.Audio.Description, pin.Description, false);

			if (pin.ArtworkUri != null)
				Add(tm.Audio.Artwork, pin.ArtworkUri.AbsoluteUri, false);

			if (pin.Uri != null)
			{
				// The same absolute URI is stored under both the audio tag and the pins tag.
				Add(tm.Audio.Uri, pin.Uri.AbsoluteUri, false);
				Add(tm.Pins.Uri, pin.Uri.AbsoluteUri, false);
			}

			Add(tm.Pins.Mode, pin.Mode, false);
			Add(tm.Pins.Type, pin.Type, false);
			// Shuffle is stored as bool.ToString(), which gives "True" or "False".
			Add(tm.Pins.Shuffle, pin.Shuffle.ToString(), false);
		}

		public override Task Play()
		{
			// Playing goes through the service by the pin's id, not by this preset's Index.
			return pins.InvokeId(pin.Id);
		}

		public override IMediaPresetIdentifier CreateIdentifier()
		{
			return new MediaPresetPinIdentifier(pin.Id);
		}
	}

	public abstract class ServicePins : Service
	{
		public const string kCacheIdFormat = "Pins({0})";

		private readonly HashSet<string> supportedModes;

		protected Watchable<uint> deviceCountSparse;
		protected Watchable<uint> accountCountSparse;

		protected Watchable<bool> accountPinsEnabled;

		protected Watchable<uint> accountMaxCount;

		protected Watchable<bool> cloudConnected;

		protected MediaSupervisor<IMediaPreset> mediaSupervisor;
		protected MediaSupervisor<IMediaPreset> mediaSupervisorSparse;

		protected ServicePins(IInjectorDevice device, meldaTo.ILog log)
			: base(device, log)
		{
			// Each watchable starts at 0 or false on device.Network; Dispose releases them after
			// base.Dispose has run.
			deviceCountSparse = new Watchable<uint>(device.Network, "DeviceCountSparse", 0);
			accountCountSparse = new Watchable<uint>(device.Network, "AccountCountSparse", 0);
			accountMaxCount = new Watchable<uint>(device.Network, "AccountMaxCount", 0);
			accountPinsEnabled = new Watchable<bool>(device.Network, "AccountPinsEnabled", false);
			cloudConnected = new Watchable<bool>(device.Network, "CloudConnected", false);

			supportedModes = new HashSet<string>();
		}

		public override void Dispose()
		{
			base.Dispose();

			DisposeUtils.SafeDispose(ref deviceCountSparse);
			DisposeUtils.SafeDispose(ref accountCountSparse);
			DisposeUtils.SafeDispose(ref accountMaxCount);
			DisposeUtils.SafeDispose(ref accountPinsEnabled);
			DisposeUtils.SafeDispose(ref cloudConnected);
		}

		public override IProxy OnCreate(IDevice aDevice)
		{
			return new ProxyPins(this, aDevice);
		}

		public IWatchable<uint> DeviceCountSparse => deviceCountSparse;

		public IWatchable<uint> AccountCountSparse => accountCountSparse;

		public IWatchable<bool> AccountPinsEnabled => accountPinsEnabled;

		public IWatchable<bool> CloudConnected => cloudConnected;

		public IWatchable<uint> AccountMax => accountMaxCount;

		/// <summary>
		/// mediaSupervisor and mediaSupervisorSparse are not assigned in this class, so a subclass
		/// must set them before either snapshot is read.
		/// </summary>
		public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => mediaSupervisor.Snapshot;

		public IWatchable<IWatchableSnapshot<IMediaPreset>> SnapshotSparse => mediaSupervisorSparse.Snapshot;

		public uint DeviceMax { get; protected set; }

		public IReadOnlyCollection<string> SupportedModes => supportedModes;

		protected void UpdateSparseCount(IList<uint> idArray)
		{
			// The first DeviceMax ids count as device slots and the rest as account slots, with 0
			// marking an empty slot; for DeviceMax 3 and ids [5,0,7,9,0] the device count is 2 and
			// the account count is 1.
			var deviceCount = idArray.Take((int)DeviceMax).Count(x => x != 0);
			var accountCount = idArray.Skip((int)DeviceMax).Count(x => x != 0);

			// The assertion runs before either watchable changes, so both counts are only updated
			// by a caller that passes Device.Network's check.
			Device.Network.Assert();

			deviceCountSparse.Update((uint)deviceCount);
			accountCountSparse.Update((uint)accountCount);
		}

		protected void AddSupportedModes(IEnumerable<string> newModes)
		{
			foreach (var m in newModes)
			{
				// Modes already in the set are ignored, so repeated calls only ever add to it.
				supportedModes.Add(m);
			}
		}

		public abstract Task InvokeId(uint id);

		public abstract Task InvokeIndex(uint index);

		public abstract Task Set(
			uint index, string mode, string type, string uri, string title,
			string description, bool shuffle, string artworkUri);


		public abstract Task Delete(uint id);

		public abstract Task Swap(uint index1, uint id1, uint index2, uint id2);
	}
}
