// Stand-in for Peldevio.Ticketing.Ticket of the maker's ticketing library, which no registry serves.
using System;
using System.Collections.Generic;
using CyreTro.Xen;
using Newtonsoft.Json.Linq;

namespace Peldevio.Ticketing
{
    /// <summary>A support ticket: who sends it, about what, from which system, with its logs as attachments.</summary>
    public class Ticket
    {
        /// <summary>The network information is the host's; the ticket does not carry it.</summary>
        public Ticket(string aInstallId, string aForename, string aSurname, string aEmail, string aComments, string aProduct, Version aVersion,
            EReleaseQuality aQuality, ETicketType aType, IDictionary<string, string> aAttachments, INetworkInfo aNetworkInfo, ISystemInfo aSystemInfo,
            IFrameworkRuntime aFrameworkRuntime)
        {
            Attachments = aAttachments;
            Details = new JObject
            {
                ["InstallId"] = aInstallId,
                ["Forename"] = aForename,
                ["Surname"] = aSurname,
                ["Email"] = aEmail,
                ["Comments"] = aComments,
                ["Product"] = aProduct,
                ["Version"] = aVersion?.ToString(),
                ["Quality"] = aQuality.ToString(),
                ["Type"] = aType.ToString(),
                ["Platform"] = aSystemInfo?.Platform.ToString(),
                ["SystemVersion"] = aSystemInfo?.VersionString,
                ["Runtime"] = aFrameworkRuntime?.VersionString
            };
        }

        /// <summary>The ticket's fields, as they are posted.</summary>
        public JObject Details { get; }

        /// <summary>Attachments by name (logs, settings), as text.</summary>
        public IDictionary<string, string> Attachments { get; }
    }
}
