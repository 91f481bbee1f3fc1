/*
 * Asks the Echo Nest artist profile endpoint for an artist's images and publishes the outcome
 * through one watchable. The constructor sends the request at once, and the watchable starts as
 * InProgress. The response callback replaces it with Failed or Complete. Dispose cancels the
 * pending request's token before disposing the watchable.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using meldaTo;
using CyreTro.Os.App;

using Peldevio.Kazoo.Info.EchoNest.Xml;

namespace Peldevio.Kazoo.Info.EchoNest
{
    class EchoNestArtistQuery : BaseQuery<EchoNestResponse>, IRelatedImages
    {
        private readonly Watchable<IQueryResult<IEnumerable<IImage>>> iRelatedImages;

        public IWatchable<IQueryResult<IEnumerable<IImage>>> RelatedImages { get { return iRelatedImages; } }
        private readonly CancellationTokenSource tokenSource = new CancellationTokenSource();

        public EchoNestArtistQuery(ILog aLog, 
                                   IWatchableThread aThread, 
                                   string aArtistName, 
                                   string aApiKey, 
                                   string aBaseUrl, 
                                   IMockableHttpClient aHttpClient) : base(aLog, aHttpClient)
        {
            // The watchable is assigned before DoQuery runs, so a callback that fires during
            // construction still has a non-null target to update.
            iRelatedImages = new Watchable<IQueryResult<IEnumerable<IImage>>>(aThread, "echonest.relatedimages", QueryResult<IEnumerable<IImage>>.InProgress());

            DoQuery(aThread, aArtistName, aApiKey, aBaseUrl);
        }

        public void Dispose()
        {
            tokenSource.Cancel();
            iRelatedImages.Dispose();
            tokenSource.Dispose();
        }

        private void DoQuery(IWatchableThread aThread, string aArtistName, string aApiKey, string aBaseUrl)
        {
            // Example with base "B/" and artist "AC/DC": the request is
            // "B/artist/profile?format=xml&api_key=K&name=AC%2FDC&bucket=images". The name is
            // escaped by Uri.EscapeDataString, so slashes, spaces and ampersands cannot split the
            // query.
            StringBuilder request = new StringBuilder(aBaseUrl);

            request.Append("artist/profile?format=xml");
            request.Append("&api_key=").Append(aApiKey);
            request.Append("&name=").Append(Uri.EscapeDataString(aArtistName));
            request.Append("&bucket=images");

            iLog.Write("Sending Echo Nest request for artist " + aArtistName + "\n");
            DoQuery(aThread, tokenSource.Token, request.ToString(), (response) =>
            {
                // Checks run in order: no response, then an invalid parameter (logged as artist
                // not found), then any other non-success code, then a missing or empty image list.
                // Each sets Failed, and only a success with at least one image sets Complete with
                // the deserialized list.
                if(response == null)
                {
                    iLog.Write("Echo nest request failed to complete\n");
                    iRelatedImages.Update(QueryResult<IEnumerable<IImage>>.Failed());
                }
                else if (response.Status.Code == EStatusCode.eInvalidParameter)
                {
                    iLog.Write("Echo nest request failed, artist not found\n");
                    iRelatedImages.Update(QueryResult<IEnumerable<IImage>>.Failed());
                }
                else if (response.Status.Code != EStatusCode.eSuccess)
                {
                    iLog.Write("Echo nest request failed: " + response.Status?.ToString() + "\n");
                    iRelatedImages.Update(QueryResult<IEnumerable<IImage>>.Failed());
                }
                else if (response.Artist.Images == null || response.Artist.Images.Count == 0)
                {
                    iLog.Write("Echo nest request failed to return related images\n");
                    iRelatedImages.Update(QueryResult<IEnumerable<IImage>>.Failed());
                }
                else
                {
                    iRelatedImages.Update(QueryResult<IEnumerable<IImage>>.Complete(response.Artist.Images));
                }
            });
        }
    }
}
