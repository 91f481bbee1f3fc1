/*
 * A second registration flow that posts the same product list with a fixed context field in place
 * of a force flag, and publishes a callback link and a banner link as a Job. The timer is armed
 * once, with the startup wait, at construction, whatever next contact is passed; that time only
 * seeds NextContact, which nothing here updates later. Timed contacts report through the callback
 * given to the constructor, while Refresh reports to its own callback. The product list is kept
 * through RoomsWatcher and SetRegistration as in the main registration class.
 */
using System;
using System.Collections.Generic;
using System.Net;
using CyreTro.Os.App;

namespace garviZo
{
    /// <summary>
    ///     Provides registration service for Tidal.
    /// </summary>
    public class TidalRegistration : IRegistration, IDisposable
    {
        /// <summary>
        /// Startup delay in milliseconds before the timed contact; 5000 by default.
        /// </summary>
        public static readonly uint kTidalRegistrationDialogStartupWait = 5000;
        private static readonly string kManufacturerPeldevio = "Peldevio";

        private readonly DisposeHandler iDisposeHandler;
        private readonly IRegistrationEndpoint iRegistrationEndpoint;
        private readonly Watchable<Job> iJob;
        private readonly Watchable<DateTime> iNextContact;
        private readonly SafeTimer iTimer;
        private readonly IStandardHouse iHouse;
        private readonly RoomsWatcher iWatcher;
        private readonly ITopologyNetwork ITopologyNetwork;
        private readonly string iInstallId;

        private IEnumerable<ITopologyRegistration> iRegistration;
        /// <summary>
        /// Receives the result of timed contacts; Refresh uses its own callback instead.
        /// </summary>
        private Action<bool> iCallback;

        private meldaTo.ILog iLog;

        public TidalRegistration(IStandardHouse aHouse, 
            IRegistrationEndpoint aRegistrationEndpoint,
            DateTime aNextContact,
            string aInstallId,
            Action<bool> aCallback,
            meldaTo.ILog aLog
            )
            :this(aHouse, aRegistrationEndpoint, aNextContact, aInstallId, aCallback, aLog, kTidalRegistrationDialogStartupWait)
        { }

        public TidalRegistration(IStandardHouse aHouse,
            IRegistrationEndpoint aRegistrationEndpoint,
            DateTime aNextContact,
            string aInstallId,
            Action<bool> aCallback,
            meldaTo.ILog aLog,
            uint aTidalRegistrationDialogStartupWait
            )
        {
            iDisposeHandler = new DisposeHandler();
            iCallback = aCallback;

            iHouse = aHouse;
            ITopologyNetwork = aHouse.Network;
            iRegistrationEndpoint = aRegistrationEndpoint;
            iInstallId = aInstallId;
            iJob = new Watchable<Job>(aHouse.Network, "Job", Job.Empty);
            iNextContact = new Watchable<DateTime>(aHouse.Network, "NextContact", aNextContact);
            iWatcher = new RoomsWatcher(iHouse, this);
            iTimer = new SafeTimer(Contact);

            // The timer is armed only here; no code in this class rearms it.
            iTimer.FireIn(aTidalRegistrationDialogStartupWait);
            iLog = aLog;
        }

        public void Dispose()
        {
            iDisposeHandler.Dispose();
            iWatcher.Dispose();
            iTimer.Cancel();
            iTimer.Dispose();
            iJob.Dispose();
            iNextContact.Dispose();
        }

        public IWatchable<Job> Action
        {
            get
            {
                // Access goes through the dispose handler's lock, and the watchable itself is
                // returned, not a snapshot of its value.
                using (iDisposeHandler.Lock())
                {
                    return iJob;
                }
            }
        }

        public IWatchable<DateTime> NextContact
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iNextContact;
                }
            }
        }

        public void Refresh(bool aForceContact, Action<bool> aCallback)
        {
            using (iDisposeHandler.Lock())
            {
                // aForceContact is not read; any pending timed contact is cancelled and the
                // contact runs at once.
                iTimer.Cancel();
                Contact(aCallback);
            }
        }

        public bool RemindMeLater()
        {
            // Always declines without contacting the endpoint.
            return false;
        }

        private void Contact()
        {
            Contact(result =>
            {
                iCallback(result);
            });
        }

        private void Contact(Action<bool> aCallback)
        {
            // There is no empty-list check, so with no known products a contact still clears the
            // Job and posts an empty products array.
            ITopologyNetwork.Schedule(() =>
                {
                    // clear current url
                    iJob.Update(Job.Empty);

                    // generate an http request                
                    var jsonRequest = new JsonObject();
                    var jsonRegistrationArray = new JsonArray();

                    foreach (var product in iRegistration)
                    {
                        var jsonRegistration = new JsonObject();
                        var productId = new JsonString(product.ProductId);
                        jsonRegistration.Add("sn", productId);
                        jsonRegistration.Add("roomName", product.Room);
                        jsonRegistration.Add("productName", product.ModelName);
                        jsonRegistration.Add("productImageUri", product.ProductImageUri);
                        jsonRegistrationArray.Add(jsonRegistration);
                    }

                    jsonRequest.Add("products", jsonRegistrationArray);
                    // A fixed context value takes the place of the overrideIgnore flag that the
                    // main registration sends.
                    jsonRequest.Add("context", "tidal");
                    jsonRequest.Add("installId", iInstallId);

                    var result = iRegistrationEndpoint.Post(jsonRequest);
                    result.ContinueWith(
                        t =>
                        {
                            try
                            {
                                // t.Result rethrows a faulted post as an AggregateException.
                                ProcessResponse(t.Result, aCallback);
                            }
                            catch (AggregateException e)
                            {
                                // On failure only the callback is told; no timer is rearmed, and
                                // the Job stays cleared.
                                aCallback(false);
                                // WebException and ArgumentException are logged and handled; any
                                // other inner exception is rethrown in a new AggregateException.
                                e.Handle(p =>
                                {
                                    if (p is WebException || p is ArgumentException)
                                    {
                                        iLog.Write("Registration contact failed " + p.Message);
                                        return true;
                                    }

                                    return false;
                                });
                            }
                    });
                });
        }

        private void ProcessResponse(JsonValue aJsonResponse, Action<bool> aCallback)
        {

            // Runs as a scheduled action on the network, like Contact, so the Job update and the
            // callback both happen there.
            ITopologyNetwork.Schedule(() =>
            {
                var map = new Dictionary<string, ITopologyRegistration>();
                foreach (var i in iRegistration)
                {
                    if (!map.ContainsKey(i.ProductId))
                    {
                        map.Add(i.ProductId, i);
                    }
                }

                // A reply that is not a JSON object leaves the Job as cleared, and the callback
                // still receives true.
                if (aJsonResponse is JsonObject)
                {
                    var objResponse = (JsonObject)aJsonResponse;
                    // Both links start as null and take the last non-empty string value seen for
                    // their key, so one may be set without the other.
                    var callbackUrl = (string)null;
                    var bannerUrl = (string)null;
                    foreach (var kvp in objResponse)
                    {
                        if (kvp.Key == "callback")
                        {
                            var jsonValue = kvp.Value as JsonString;
                            if (jsonValue != null && !String.IsNullOrEmpty(jsonValue.Value))
                            {
                                callbackUrl = jsonValue.Value;
                            }
                        }
                        if (kvp.Key == "banner")
                        {
                            var jsonValue = kvp.Value as JsonString;
                            if (jsonValue != null && !String.IsNullOrEmpty(jsonValue.Value))
                            {
                                bannerUrl = jsonValue.Value;
                            }
                        }
                    }

                    // Example: {"callback":"", "banner":"b"} gives a Job with a null Url and a
                    // BannerUrl of "b"; ForcedContact is always false on this path.
                    iJob.Update(new Job(callbackUrl, bannerUrl));
                }

                aCallback(true);
            });

            
        }

        /// <summary>
        /// Returns the string at aKey, or null when the key maps to null or to a non-string value.
        /// </summary>
        private string GetStringValue(JsonObject aValue, string aKey)
        {
            var jsonValue = aValue[aKey];
            if (jsonValue != null)
            {
                var jsonString = jsonValue as JsonString;
                if (jsonString != null)
                {
                    return jsonString.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// As in the main registration, only "Peldevio" products are kept, and the list is replaced
        /// wholesale.
        /// </summary>
        internal void SetRegistration(IEnumerable<ITopologyRegistration> aRegistration)
        {
            var garviZos = new List<ITopologyRegistration>();
            foreach (var registration in aRegistration)
            {
                if (registration.ManufacturerName == kManufacturerPeldevio)
                {
                    garviZos.Add(registration);
                }
            }

            // Because the reference is replaced, a contact that is already enumerating keeps the
            // previous list.
            iRegistration = garviZos;
        }


        #region RoomsWatcher implementation ...
        /// <summary>
        /// The same watcher as in the main class, bound to this type.
        /// </summary>
        private class RoomsWatcher : IWatcher<IEnumerable<ITopologyRegistration>>, IDisposable
        {
            private readonly DisposeHandler iDisposeHandler;
            private readonly TidalRegistration iRegistration;
            private readonly IStandardHouse iHouse;

            public RoomsWatcher(IStandardHouse aHouse, TidalRegistration aRegistration)
            {
                iDisposeHandler = new DisposeHandler();
                iHouse = aHouse;
                iRegistration = aRegistration;
                iHouse.Registrations.AddWatcher(this);
            }

            public void Dispose()
            {
                iDisposeHandler.Dispose();
                iHouse.Network.Execute(() => iHouse.Registrations.RemoveWatcher(this));
            }

            #region IWatcher<IEnumerable<ITopologyRegistration>> Members

            public void ItemOpen(string aId, IEnumerable<ITopologyRegistration> aValue)
            {
                iRegistration.SetRegistration(aValue);
            }

            public void ItemUpdate(string aId, IEnumerable<ITopologyRegistration> aValue, IEnumerable<ITopologyRegistration> aPrevious)
            {
                iRegistration.SetRegistration(aValue);
            }

            public void ItemClose(string aId, IEnumerable<ITopologyRegistration> aValue)
            {
                // Closing empties the list; later contacts then post an empty products array.
                iRegistration.SetRegistration(new List<ITopologyRegistration>());
            }

            #endregion
        }
        #endregion
    }
}
