/*
 * A Sender mock whose metadata starts with an empty name and a URI built from the device's Udn.
 * The "name" word replaces only the name and keeps that URI.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os
{
    /// <summary>
    /// In-memory Sender service. Words: name &lt;words&gt;.
    /// </summary>
    public class ServiceSenderMock : ServiceSender
    {
        public ServiceSenderMock(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
            iMetadata.Update(new SenderMetadata(string.Empty, "ohz://239.255.255.250:51972/" + aDevice.Udn));
        }

        public override void Execute(IEnumerable<string> aValue)
        {
            // An empty word list throws at words[0], and any other first word throws
            // NotSupportedException.
            string[] words = aValue.ToArray();
            switch (words[0].ToLowerInvariant())
            {
                case "name":
                    iMetadata.Update(new SenderMetadata(string.Join(" ", words.Skip(1)), iMetadata.Value.Uri));
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
