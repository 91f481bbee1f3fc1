/*
 * Lets Json.NET build a Track whenever it must deserialize into the ITrack interface.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using CyreTro.Os.App;

namespace telreRen
{
    class TrackConvertor : CustomCreationConverter<ITrack>
    {
        public override ITrack Create(Type objectType)
        {
            return new Track();
        }
    }
}
