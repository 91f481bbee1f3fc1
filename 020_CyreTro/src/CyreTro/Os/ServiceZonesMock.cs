using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// In-memory Zones service: the mock network sets the zone master's routes through Execute.
    /// </summary>
    public sealed class ServiceZonesMock : ServiceZones
    {
        public ServiceZonesMock(IInjectorDevice aDevice, meldaTo.ILog aLog)
            : base(aDevice, aLog)
        {
        }

        /// <summary>
        /// Words: map &lt;inputUdn&gt; [outputUdn ...] replaces the routes of that input with one
        /// to each output given; with none, the input's routes go. An unknown word throws
        /// NotSupportedException.
        /// </summary>
        public override void Execute(IEnumerable<string> aCommand)
        {
            string[] words = aCommand.ToArray();
            if (words[0].ToLowerInvariant() != "map")
            {
                throw new NotSupportedException();
            }
            string input = words[1];
            Start(() => mappings.Update(mappings.Value.Where(m => m.InputUdn != input)
                .Concat(words.Skip(2).Select(o => new ZoneMapping { InputUdn = input, OutputUdn = o })).ToList()));
        }
    }
}
