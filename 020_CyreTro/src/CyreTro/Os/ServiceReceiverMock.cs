using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// In-memory Receiver service. It plays only while it has a sender to listen to; without one,
    /// Play leaves it waiting. Words: sender &lt;bool&gt; (a sender appears or goes; a playing
    /// receiver then waits, a waiting one plays).
    /// </summary>
    public class ServiceReceiverMock : ServiceReceiver
    {
        private bool iHasSender;

        public ServiceReceiverMock(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
        }

        public override Task Play() => Start(() => iTransportState.Update(iHasSender ? "Playing" : "Waiting"));
        public override Task Stop() => Start(() => iTransportState.Update("Stopped"));
        public override Task SetSender(ISenderMetadata aSender) => Start(() => iSender.Update(aSender));

        public override void Execute(IEnumerable<string> aValue)
        {
            string[] words = aValue.ToArray();
            switch (words[0].ToLowerInvariant())
            {
                case "sender":
                    iHasSender = bool.Parse(words[1]);
                    if (iTransportState.Value != "Stopped")
                    {
                        iTransportState.Update(iHasSender ? "Playing" : "Waiting");
                    }
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
