using System;
using System.Collections.Generic;
using System.Linq;
using Peldevio.Ticketing;
using Peldevio.Ticketing.Interfaces;
using CyreTro.Os.App;

namespace Kazoo.Core.Mocking
{
    class MockTicketFactory : ITicketFactory, IDisposable, IMockable
    {
        public MockTicketFactory(IWatchableThread aThread)
        {
            iThread = aThread;
            iCallbacks = new Queue<ITicketSubmission>();
            iPending = new Queue<Action<ITicketSubmission>>();
        }

        public void Execute(IEnumerable<string> aValue)
        {
            iThread.Execute(() =>
            {
                var command = aValue.First().ToLowerInvariant();

                // "success [requestId] [title]" defaults to request id "1" and an empty title;
                // "error [title]" wraps the title in an Exception.
                if (command == "success")
                {
                    var requestId = GetValue(aValue, 1, "1");
                    var title = GetValue(aValue, 2, "");
                    var submission = new TicketSubmission(requestId, title);

                    // An outcome goes to the oldest waiting callback; without one it is stored for
                    // the next Create.
                    if (iPending.Count() > 0)
                    {
                        iCallbackCount++;
                        iPending.Dequeue()(submission);
                    }
                    else
                    {
                        iCallbacks.Enqueue(submission);
                    }
                }
                else if (command == "error")
                {
                    var title = GetValue(aValue, 1, "");
                    var submission = new TicketSubmission(new Exception(title));

                    if (iPending.Count() > 0)
                    {
                        iCallbackCount++;
                        iPending.Dequeue()(submission);
                    }
                    else
                    {
                        iCallbacks.Enqueue(submission);
                    }
                }
                else
                {
                    throw new NotSupportedException();
                }
            });
        }

        /// <summary>
        /// Zero-based; "success" alone gives the defaults for positions 1 and 2.
        /// </summary>
        private string GetValue(IEnumerable<string> aValue, int aPosition, string aDefault)
        {
            return aValue.Count() <= aPosition
                ? aDefault
                : aValue.Skip(aPosition).Take(1).Single();
        }
        
        public bool IsDebug { get { return true; } }

        /// <summary>
        /// Scheduled, so the callback always runs later on the watchable thread, either with the
        /// oldest stored outcome or once Execute supplies one.
        /// </summary>
        public void Create(TicketRequest aTicketRequest, Action<ITicketSubmission> aCallback)
        {
            iThread.Schedule(() =>
            {
                if (iCallbacks.Count > 0)
                {
                    iCallbackCount++;
                    aCallback(iCallbacks.Dequeue());
                }
                else
                {
                    iPending.Enqueue(aCallback);
                }
            });
        }

        public void Dispose()
        {
        }

        private readonly Queue<ITicketSubmission> iCallbacks;
        private readonly Queue<Action<ITicketSubmission>> iPending;
        private readonly IWatchableThread iThread;
        private UInt32 iCallbackCount = 0;
        public UInt32 CallbackCount { get { return iCallbackCount; } }
    }
}
