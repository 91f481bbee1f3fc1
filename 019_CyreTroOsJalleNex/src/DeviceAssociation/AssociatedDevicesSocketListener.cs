/*
 * Keeps a watchable list of associated devices up to date from websocket messages rather than by
 * polling. Each text message is decoded as UTF-8, parsed by the message factory and handled on the
 * watchable thread: an associate message adds a device, a disassociate message removes one, and a
 * hello message triggers a full fetch from the device service. An authentication status watcher
 * creates the device service on login and clears it on logout; a fetch asked for while there is no
 * service is remembered and run at the next login. Disassociation and full fetches both go through
 * whichever device service is current at the time of the call.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using CyreTro.Os.JalleNex.Authentication;
using CyreTro.Os.JalleNex.DataObjects;
using CyreTro.Os.JalleNex.Services;
using CyreTro.Os.JalleNex.Socket;
using meldaTo;
using CyreTro.Os.App.WebSockets;

namespace CyreTro.Os.JalleNex.DeviceAssociation
{
    public class AssociatedDevicesSocketListener : IAssociatedDevicesListener, IDisposable
    {
        private readonly Watchable<IEnumerable<IAssociatedDevice>> watchableDevices;
        private readonly ISocketMessageFactory messageFactory;
        private readonly IWatchableThread thread;
        private readonly IJalleNexAuthentication jalleNexAuthentication;
        private readonly ILog log;

        private readonly IDisposable messageSubscription;
        private readonly HttpClient httpClient;
        private readonly IDisposable statusWatcher;

        // These hold the message type for our own "message factory" messages, which are
        // a hack included as a workaround for odd behaviour from the websocket service.
        // On occasions they send a HELLO message on their socket, and we use this as a
        // trigger to perform a full device sync.
        internal const string kHelloMessage = "JALLENEX_WEBSOCKET_HELLO";
        /// <summary>
        /// Type strings matched in the message switch; any other type is ignored.
        /// </summary>
        internal const string kDeviceAssociatedMessage = "account/DEVICE_ASSOCIATED";
        internal const string kDeviceDisassociatedMessage = "account/DEVICE_DISASSOCIATED";

        /// <summary>
        /// Working list; it is handed to the watchable as the initial value, but every later update
        /// passes an array copy so observers don't see subsequent edits.
        /// </summary>
        private readonly List<IAssociatedDevice> devices;
        private bool disposed = false;
        private IDevices devicesApi;
        /// <summary>
        /// Set when a fetch is asked for while no device service exists, cleared as soon as a fetch
        /// is started.
        /// </summary>
        private bool pendingGetLatestDevices;

        public AssociatedDevicesSocketListener(IWatchableThread thread, IHttpClientFactory httpClientFactory, IJalleNexAuthentication jalleNex, ISocketMessageFactory messageFactory, IObservable<WebSocketMessage> messages, ILog log)
        {
            this.thread = thread;

            httpClient = httpClientFactory.CreateClient();
            jalleNexAuthentication = jalleNex;
            devices = new List<IAssociatedDevice>();
            this.messageFactory = messageFactory;
            this.log = log.With(nameof(AssociatedDevicesSocketListener), nameof(AssociatedDevicesSocketListener));

            watchableDevices = new Watchable<IEnumerable<IAssociatedDevice>>(this.thread, "AssociatedDevices", devices);
            messageSubscription = messages.Subscribe(HandleMessage);

            statusWatcher = jalleNexAuthentication.Status.CreateWatcher(s =>
            {
                if (s.IsLoggedIn)
                {
                    // The token is read from the status watchable's current value, and no base URL
                    // is given, so BaseUrl stays null.
                    devicesApi = CreateDeviceService(new ServiceConfiguration(httpClient, jalleNexAuthentication.Status.Value.BearerToken));
                    if (pendingGetLatestDevices)
                    {
                        GetLatestDevices();
                    }
                }
                else
                {
                    // Clearing this makes DisassociateDevice fail and makes GetLatestDevices defer
                    // until the next login.
                    devicesApi = null;
                }
            });
        }

        private void HandleMessage(WebSocketMessage msg)
        {
            if (msg == null)
            {
                log.Write("Null message received from websocket : ignoring");
                return;
            }

            if (msg.MessageType != EWebSocketMessageType.Text)
            {
                log.Write("non text-type message received from websocket : ignoring");
                return;
            }

            try
            {
                // Decoding and parsing sit inside the try so a malformed message is logged instead
                // of being raised into the message stream.
                var stringMessage = Encoding.UTF8.GetString(msg.Message, 0, msg.Message.Length);
                var socketMessage = messageFactory.Create(stringMessage);

                thread.Schedule(() =>
                {
                    // check status : if listener no longer running then return
                    if (disposed)
                    {
                        return;
                    }

                    switch (socketMessage.Type)
                    {
                        // The hello message is answered with a full resync.
                        case kHelloMessage:
                            GetLatestDevices();
                            break;
                        case kDeviceAssociatedMessage:
                            var added = new AssociatedDeviceWrapper(socketMessage, DisassociateDevice);
                            // An associate message lacking a serial number or Id is not trusted
                            // for an incremental add; a full fetch is done instead.
                            if (!string.IsNullOrEmpty(added.SerialNumber) && !string.IsNullOrEmpty(added.Id))
                            {
                                // Duplicate Ids are ignored, and observers are only updated when
                                // the list actually changes.
                                if (!devices.Any(d => d.Id == added.Id))
                                {
                                    devices.Add(added);
                                    watchableDevices.Update(devices.ToArray());
                                }
                            }
                            else
                            {
                                GetLatestDevices();
                            }
                            break;
                        case kDeviceDisassociatedMessage:
                            var removed = new AssociatedDeviceWrapper(socketMessage, DisassociateDevice);
                            // Matching is by Id only; an unknown Id leaves the list untouched, and
                            // SingleOrDefault throws if two entries share the Id.
                            var deviceToRemove = devices.SingleOrDefault(d => d.Id == removed.Id);
                            if (deviceToRemove != null)
                            {
                                devices.Remove(deviceToRemove);
                                watchableDevices.Update(devices.ToArray());
                            }
                            break;
                    }
                });
            }
            catch(Exception e)
            {
                // The payload is decoded again just for the log line, with a placeholder if that
                // decoding fails too.
                var str = "";
                try
                {
                    str = Encoding.UTF8.GetString(msg.Message, 0, msg.Message.Length);
                }
                catch
                {
                    str = "<<non-UTF8 string>>";
                }

                log.Write($"Error parsing socket message: {e}, {str}, {msg.MessageType}");
            }
        }

        private class AssociatedDeviceWrapper : IAssociatedDevice
        {
            private readonly Func<string, Task> disassociateDevice;
            /// <summary>
            /// Builds a wrapper from a device returned by the device service, copying its fields
            /// once.
            /// </summary>
            public AssociatedDeviceWrapper(AssociatedDevice device, Func<string, Task> disassociateDevice)
            {
                this.disassociateDevice = disassociateDevice;

                Id = device.Id;
                SerialNumber = device.SerialNumber;
                Name = device.Name;
                ModelName = device.Model;
                DeviceType = device.DeviceCapabilities?.DeviceType;
            }

            /// <summary>
            /// Builds a wrapper from the message's meta object: deviceId and serialNumber are read
            /// directly, name and modelName default to empty when absent, and DeviceType is always
            /// empty.
            /// </summary>
            public AssociatedDeviceWrapper(ISocketMessage socketMessage, Func<string, Task> disassociateDevice)
            {
                this.disassociateDevice = disassociateDevice;
                this.Id = socketMessage.Meta.Value<string>("deviceId");
                this.SerialNumber = socketMessage.Meta.Value<string>("serialNumber");

                JToken tok;
                if (socketMessage.Meta.TryGetValue("name", out tok))
                {
                    Name = tok.Value<string>();
                }
                else
                {
                    Name = string.Empty;
                }

                if (socketMessage.Meta.TryGetValue("modelName", out tok))
                {
                    ModelName = tok.Value<string>();
                }
                else
                {
                    ModelName = string.Empty;
                }

                DeviceType = string.Empty;
            }

            public string Id { get; private set; }
            public string SerialNumber { get; private set; }
            public string Name { get; private set; }
            public string ModelName { get; private set; }
            public string DeviceType { get; private set; }
            public string ManufacturerName => "Peldevio Products Ltd";
            public string ProductImageUri { get; private set; } = null;

            public Task Disassociate()
            {
                // Calls back into the listener with the serial number, so the device service used
                // is the one current at call time, not at creation.
                return disassociateDevice.Invoke(SerialNumber);
            }
        }

        /// <summary>
        /// With no device service this returns a faulted task rather than throwing, so callers see
        /// the failure when they await it.
        /// </summary>
        private Task DisassociateDevice(string serialNumber)
        {
            if(devicesApi == null)
            {
                return Task.Run(() => { throw new Exception($"Cannot disassociate device { serialNumber } as API no longer subscribed"); });
            } 
            return devicesApi?.DeleteDevicesAsync(Category2.Ds, serialNumber);
        }

        private void GetLatestDevices()
        {
            if (devicesApi == null)
            {
                pendingGetLatestDevices = true;
                return;
            }

            pendingGetLatestDevices = false;

            // The fetch is never cancelled by the listener; its outcome is processed on the
            // watchable thread.
            devicesApi.GetAsync(CancellationToken.None).ContinueWith(t => 
            {
                thread.Schedule(() =>
                {
                    if (t.IsFaulted == false && t.IsCanceled == false)
                    {
                        var updateDevices = t.Result;
                        // Only the ordered Id sequences are compared: ids [A,B] against [B,A]
                        // replace the list, while identical ids with changed names leave it and
                        // its observers untouched.
                        if (!devices.Select(d => d.Id).SequenceEqual(updateDevices.Select(d => d.Id)))
                        {
                            devices.Clear();
                            devices.AddRange(updateDevices.Select(d => new AssociatedDeviceWrapper(d, DisassociateDevice)));                            
                            watchableDevices.Update(devices.ToArray());
                        }
                    }
                    else if(t.IsFaulted == true)
                    {
                        log.Write(t.Exception.GetBaseException().ToString());
                        // Token failures ask authentication for a renewal; the resulting login
                        // status then rebuilds the device service.
                        if (t.Exception.GetBaseException() is InvalidTokenException)
                        {
                            jalleNexAuthentication.TryRenewToken();
                        }
                    }
                    else
                    {
                        log.Write("GetLatestDevices() task cancelled");
                    }
                });
            });
        }

        protected virtual IDevices CreateDeviceService(ServiceConfiguration configuration)
        {
            return new Devices(configuration);
        }

        public IWatchable<IEnumerable<IAssociatedDevice>> Devices => watchableDevices;
        /// <summary>
        /// Nothing to do, since updates arrive only from socket messages.
        /// </summary>
        public void CheckNow()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Set before anything else so callbacks already queued on the thread return early.
                disposed = true;

                statusWatcher.Dispose();
                httpClient.Dispose();
                messageSubscription.Dispose();
                watchableDevices.Dispose();
            }
        }
    }
}
