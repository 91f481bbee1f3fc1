/*
 * Keeps the household's registered products of one manufacturer and contacts the registration
 * endpoint on a timer. It publishes the returned callback link as a Job and the next check-in time
 * as NextContact. RoomsWatcher feeds the product list into SetRegistration. The timer or Refresh
 * calls Contact, which builds and posts the JSON query inside an action scheduled on the network.
 * ProcessResponse, also scheduled, reads the reply, updates the Job and rearms the timer through
 * SetNextContact. The product list is written by watcher callbacks and read whenever a contact
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using CyreTro.Os.App;

namespace garviZo
{
    /// <summary>
    /// Periodically posts the household's Peldevio products to the endpoint and publishes the
    /// returned callback link and next check-in time.
    /// </summary>
    public class Registration : IRegistration, IMockable, IDisposable
    {
        /// <summary>
        /// Delay in milliseconds used when the saved next contact is already past or a contact is
        /// forced.
        /// </summary>
        public static readonly uint kRegistrationDialogStartupWait = 15000;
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

        /// <summary>
        /// Holds only the filtered products; each watcher callback replaces it as a whole rather
        /// than editing it.
        /// </summary>
        private IEnumerable<ITopologyRegistration> iRegistration;
        private uint iRegistrationDialogStartupWait;
        private meldaTo.ILog iLog;

        public Registration(IStandardHouse aHouse, 
            IRegistrationEndpoint aRegistrationEndpoint,
            DateTime aNextContact,
            bool aForceContact,
            string aInstallId,
            meldaTo.ILog aLog)
            : this(aHouse, aRegistrationEndpoint, aNextContact, aForceContact, aInstallId, aLog, kRegistrationDialogStartupWait)
        { }

        public Registration(IStandardHouse aHouse,
            IRegistrationEndpoint aRegistrationEndpoint,
            DateTime aNextContact,
            bool aForceContact,
            string aInstallId,
            meldaTo.ILog aLog,
            uint aRegistrationDialogStartupWait
            )
        {
            iDisposeHandler = new DisposeHandler();
            iRegistrationDialogStartupWait = aRegistrationDialogStartupWait;
            iLog = aLog;

            iHouse = aHouse;
            ITopologyNetwork = aHouse.Network;
            iRegistrationEndpoint = aRegistrationEndpoint;
            iInstallId = aInstallId;
            iJob = new Watchable<Job>(aHouse.Network, "Job", Job.Empty);
            iNextContact = new Watchable<DateTime>(aHouse.Network, "NextContact", aNextContact);
            iWatcher = new RoomsWatcher(iHouse, this);
            
            iTimer = new SafeTimer(Contact);
            // Arms the timer straight away from the saved time, so a past time or a forced contact
            // fires after the startup wait.
            SetNextContact(aForceContact, aNextContact);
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
                // Any pending timed contact is cancelled before contacting at once; the contact
                // itself may rearm the timer, from a nextCheckin in the reply, from an empty
                // product list or after a failure.
                iTimer.Cancel();
                Contact(aForceContact, aCallback);
            }
        }

        public bool RemindMeLater()
        {
            // Sends the current filtered product list and install id; unlike Contact, this call is
            // not scheduled and runs on the caller's thread.
            return iRegistrationEndpoint.RemindMeLater(iRegistration, iInstallId);
        }

        private void SetNextContact(DateTime aNextContact)
        {
            SetNextContact(false, aNextContact);
        }

        private void SetNextContact(bool aForceContact, DateTime aNextContact)
        {
            // update watchable
            iNextContact.Update(aNextContact);

            // configure timer
            TimeSpan waitPeriod = aNextContact.Subtract(DateTime.Now);
            // Example: a next contact 10 minutes ahead gives about 600000 ms, and the timer fires
            // then; a time in the past, or a forced contact, uses the startup wait instead (15000
            // ms by default).
            if (waitPeriod.TotalMilliseconds < 0 | aForceContact)
            {
                iTimer.FireIn(iRegistrationDialogStartupWait);
            }
            else
            {
                iTimer.FireIn((uint)waitPeriod.TotalMilliseconds);
            }
        }

        private void Contact()
        {
            // Timer entry point: an unforced contact whose result is discarded.
            Contact(false, result => { });
        }

        private void Contact(bool aForceContact, Action<bool> aCallback)
        {
            // The whole contact runs as an action scheduled on the network, so the product list is
            // read and the Job is cleared inside that action.
            ITopologyNetwork.Schedule(() =>
            {
                // With no products there is nothing to register, so the call is skipped unless it
                // is forced. The timer is then rearmed and the callback reports false.
                if (iRegistration.Count() == 0 && !aForceContact)
                {
                    SetNextContact(iNextContact.Value);
                    aCallback(false);
                    return;
                }

                // clear current url
                iJob.Update(Job.Empty);

                // generate an http request                
                var jsonRequest = new JsonObject();
                var jsonRegistrationArray = new JsonArray();

                foreach (var product in iRegistration)
                {
                    // Each product becomes one object holding its serial as sn, plus room, model
                    // name and image URI; two products give a two-entry products array in list
                    // order.
                    var jsonRegistration = new JsonObject();
                    var productId = new JsonString(product.ProductId);
                    jsonRegistration.Add("sn", productId);
                    jsonRegistration.Add("roomName", product.Room);
                    jsonRegistration.Add("productName", product.ModelName);
                    jsonRegistration.Add("productImageUri", product.ProductImageUri);
                    jsonRegistrationArray.Add(jsonRegistration);
                }

                jsonRequest.Add("products", jsonRegistrationArray);
                // overrideIgnore carries the force flag, so the request records whether this
                // contact was forced.
                jsonRequest.Add("overrideIgnore", aForceContact);
                jsonRequest.Add("installId", iInstallId);

                var result = iRegistrationEndpoint.Post(jsonRequest);
                // ProcessResponse schedules its own work back onto the network, so the Job and
                // timer updates happen in a scheduled action.
                result.ContinueWith(
                    t =>
                    {
                        try
                        {
                            // t.Result rethrows a faulted post as an AggregateException, which the
                            // catch below handles.
                            ProcessResponse(aForceContact, t.Result, aCallback);
                        }
                        catch (AggregateException e)
                        {
                            // On failure the timer is rearmed from the current NextContact, so a
                            // time already in the past retries after the startup wait.
                            ITopologyNetwork.Schedule(() => SetNextContact(iNextContact.Value));
                            aCallback(false);
                            // Handle logs WebException and ArgumentException and marks them
                            // handled; any other inner exception is rethrown in a new
                            // AggregateException, after the callback has already reported false.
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

        private void ProcessResponse(bool aForcedContact, JsonValue aJsonResponse, Action<bool> aCallback)
        {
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

                // A reply that is not a JSON object leaves the Job as it was cleared before the
                // post and leaves the schedule unchanged, yet the callback still reports true.
                if (aJsonResponse is JsonObject)
                {
                    var objResponse = (JsonObject)aJsonResponse;
                    foreach (var kvp in objResponse)
                    {
                        // A callback key with an empty or non-string value clears the Job;
                        // otherwise the Job carries the link and whether this contact was forced.
                        if(kvp.Key == "callback")
                        {
                            var jsonValue = kvp.Value as JsonString;
                            if (jsonValue == null || String.IsNullOrEmpty(jsonValue.Value))
                            {
                                iJob.Update(Job.Empty);
                            }
                            else
                            {
                                iJob.Update(new Job(jsonValue.Value, aForcedContact));
                            }
                        }
                        else if(kvp.Key == "nextCheckin")
                        {
                            var jsonValue = kvp.Value as JsonString;
                            if (jsonValue != null && !String.IsNullOrEmpty(jsonValue.Value))
                            {
                                try
                                {
                                    // "r" is the RFC 1123 format, for example "Sun, 06 Nov 1994
                                    // 08:49:37 GMT". An unparsable value is ignored and the
                                    // current schedule is kept. The parse gives the GMT time unmarked,
                                    // so it is turned to local time, as DateTime.Now is.
                                    SetNextContact(DateTime.ParseExact(jsonValue.Value, "r", CultureInfo.InvariantCulture).ToLocalTime());
                                }
                                catch { }
                            }
                        }
                    }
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

        internal void SetRegistration(IEnumerable<ITopologyRegistration> aRegistration)
        {
            var garviZos = new List<ITopologyRegistration>();
            foreach (var registration in aRegistration)
            {
                // Only products whose manufacturer is exactly "Peldevio" are sent; the comparison
                // is ordinal and case-sensitive.
                if (registration.ManufacturerName == kManufacturerPeldevio)
                {
                    garviZos.Add(registration);
                }
            }

            // Because the reference is replaced, a contact that is already enumerating keeps the
            // previous list.
            iRegistration = garviZos;            
        }

        #region IMockable members ...
        /// <summary>
        /// Test hook: only "refresh", in any letter case, is accepted, taken from the first value;
        /// an empty sequence makes First throw InvalidOperationException.
        /// </summary>
        public void Execute(IEnumerable<string> aValue)
        {
            var lowerCaseValue = aValue.First().ToLowerInvariant();
            if (lowerCaseValue == "refresh")
            {
                // A forced refresh whose callback cancels the timer; on success that callback runs
                // after any nextCheckin rearm, so no timed contact follows.
                Refresh(true, result => { iTimer.Cancel(); });
            }
            else
            {
                throw new NotSupportedException();
            }
        }
        #endregion

        #region RoomsWatcher implementation ...
        /// <summary>
        /// Forwards changes in the house's registrations into SetRegistration; it adds itself as a
        /// watcher on construction and removes itself through the network on disposal.
        /// </summary>
        private class RoomsWatcher : IWatcher<IEnumerable<ITopologyRegistration>>, IDisposable
        {
            private readonly DisposeHandler iDisposeHandler;
            private readonly Registration iRegistration;
            private readonly IStandardHouse iHouse;

            public RoomsWatcher(IStandardHouse aHouse, Registration aRegistration)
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
                // A closed item empties the list, so timed contacts are skipped until products
                // return, while forced ones still post an empty array.
                iRegistration.SetRegistration(new List<ITopologyRegistration>());
            }

            #endregion
        }
        #endregion
    }
}
