/*
 * Scripted registration endpoint: "post" commands queue JSON replies that Post hands out in order,
 * and "remindmelater" sets what RemindMeLater returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using garviZo;
using CyreTro.Os.App;

namespace Kazoo.Core.Mocking
{
    class MockRegistrationEndpoint : IRegistrationEndpoint, IMockable
    {
        private readonly IWatchableThread iThread;
        private readonly Queue<JsonValue> iQueue;

        private bool iRemindMeLater;

        public MockRegistrationEndpoint(IWatchableThread aThread)
        {
            iThread = aThread;
            iQueue = new Queue<JsonValue>();
        }

        public void Execute(IEnumerable<string> aValue)
        {
            iThread.Execute(() =>
            {
                var command = aValue.First().ToLowerInvariant();

                if (command == "post")
                {
                    // Remaining tokens are rejoined with single spaces, so one reply may span
                    // several tokens.
                    var value = string.Join(" ", aValue.Skip(1));
                    var json = JsonParser.Parse(value);
                    // Locked because Post reads the queue from a task pool thread, not the
                    // watchable thread.
                    lock (iQueue)
                    {
                        iQueue.Enqueue(json);
                    }
                }
                // A separate test; any other command is ignored rather than rejected.
                if (command == "remindmelater")
                {
                    iRemindMeLater = bool.Parse(aValue.Skip(1).Take(1).Single());
                }
            });
        }

        /// <summary>
        /// Ignores the posted value; the task spins until a reply is queued and returns the oldest
        /// one.
        /// </summary>
        public Task<JsonValue> Post(JsonValue aValue)
        {
            return Task.Factory.StartNew(() =>
            {
                JsonValue output;
                while (true)
                {
                    lock (iQueue)
                    {
                        if (iQueue.Any())
                        {
                            output = iQueue.Dequeue();
                            break;
                        }
                    }
                }

                return output;
            });
        }

        public bool RemindMeLater(IEnumerable<ITopologyRegistration> aRegistrations, string aInstallId)
        {
            return iRemindMeLater;
        }
    }
}
