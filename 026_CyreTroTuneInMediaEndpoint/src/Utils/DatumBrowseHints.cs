using System;

using CyreTro.Os.App;

namespace CyreTro.TuneIn.MediaEndpoint.Utils
{
    /// <summary>
    /// Reads back the values a TuneIn datum's id carries to reload it: the guide id, the key, the
    /// link and the hint that says how the link is used.
    /// </summary>
    public class DatumBrowseHints
    {
        public DatumBrowseHints(IMediaDatum aDatum)
        {
            var query = Lri.ParseQuery(new Uri(aDatum.Id).Query.TrimStart('?'));
            string value;
            Id = query.TryGetValue(TuneInMediaDatumFactory.kId, out value) ? value : null;
            Key = query.TryGetValue(TuneInMediaDatumFactory.kKey, out value) ? value : null;
            Link = query.TryGetValue(TuneInMediaDatumFactory.kLink, out value) ? value : null;
            Hint = query.TryGetValue(TuneInMediaDatumFactory.kHint, out value) ? value : null;
        }

        public string Id { get; }
        public string Key { get; }
        public string Link { get; }
        public string Hint { get; }

        public bool HasLink
        {
            get { return Link != null; }
        }
    }
}
