/*
 * Asks last.fm's artist.getInfo for one artist and publishes the biography and the best profile
 * image through two watchables. The constructor sends the request at once with both watchables
 * InProgress. The callback runs CheckResponse, which fails both on a bad reply. Only on a usable
 * reply do UpdateBiography and UpdateProfileImage settle each one independently. Dispose cancels
 * the pending request's token before disposing the watchables.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using meldaTo;
using CyreTro.Os.App;

using Peldevio.Kazoo.Info.LastFm.Xml;

namespace Peldevio.Kazoo.Info.LastFm
{
    public class LastFmArtistQuery : BaseQuery<LastFmResponse>, IArtistBiography
    {
        private readonly Watchable<IQueryResult<IBiography>> iBiography;
        private readonly Watchable<IQueryResult<IImage>> iProfileImage;

        public IWatchable<IQueryResult<IBiography>> Biography { get { return iBiography; } }
        public IWatchable<IQueryResult<IImage>> ProfileImage { get { return iProfileImage; } }
        private readonly CancellationTokenSource tokenSource = new CancellationTokenSource();

        public LastFmArtistQuery(ILog aLog,
                                 IWatchableThread aThread, 
                                 string aArtistName, 
                                 string aApiKey, 
                                 string aBaseUrl,
                                 IMockableHttpClient aHttpClient,
                                 string aLang) : base(aLog, aHttpClient)
        {
            // Both watchables are created before DoQuery, so the response callback always has them
            // to update.
            iBiography = new Watchable<IQueryResult<IBiography>>(aThread, "lastfm.bio", QueryResult<IBiography>.InProgress());
            iProfileImage = new Watchable<IQueryResult<IImage>>(aThread, "lastfm.profileimage", QueryResult<IImage>.InProgress());

            DoQuery(aThread, aArtistName, aApiKey, aBaseUrl, aLang);
        }

        public void Dispose()
        {
            tokenSource.Cancel();
            iBiography.Dispose();
            iProfileImage.Dispose();
            tokenSource.Dispose();
        }

        private void DoQuery(IWatchableThread aThread, string aArtistName, string aApiKey, string aBaseUrl, string aLang)
        {
            // With base "B" and artist "Guns N Roses" the request is
            // "B?api_key=K&lang=en&artist=Guns+N+Roses&autocorrect=1&method=artist.getInfo".
            // WebUtility.UrlEncode turns spaces into plus signs, while the key and language are
            // appended unescaped.
            StringBuilder request = new StringBuilder(aBaseUrl);

            request.Append("?api_key=").Append(aApiKey);
            request.Append("&lang=").Append(aLang);
            request.Append("&artist=").Append(WebUtility.UrlEncode(aArtistName));
            request.Append("&autocorrect=1");
            request.Append("&method=artist.getInfo");

            iLog.Write("Sending last.fm request for artist " + aArtistName + "\n");
            DoQuery(aThread, tokenSource.Token, request.ToString(), (response) =>
            {
                if(CheckResponse(iLog, response))
                {
                    UpdateBiography(iLog, response.Artist.Biography);
                    UpdateProfileImage(iLog, response.Artist.Images);
                }
            });
        }

        /// <summary>
        /// Returns true only when an artist element came back; otherwise it logs and sets both
        /// watchables to Failed. An error whose code is eInvalidParameters does not fail here by
        /// itself, so such a reply falls through to the artist check.
        /// </summary>
        private bool CheckResponse(ILog aLog, LastFmResponse response)
        {
            if (response == null)
            {
                aLog.Write("last.fm request failed to complete\n");
                iBiography.Update(QueryResult<IBiography>.Failed());
                iProfileImage.Update(QueryResult<IImage>.Failed());
            }
            else if (response.Error != null && response.Error.Code != LastFm.Xml.EErrorCode.eInvalidParameters)
            {
                aLog.Write("last.fm request failed: " + (response.Error?.ToString()) + "\n");
                iBiography.Update(QueryResult<IBiography>.Failed());
                iProfileImage.Update(QueryResult<IImage>.Failed());
            }
            else if (response.Artist == null)
            {
                aLog.Write("last.fm request failed, no artist found\n");
                iBiography.Update(QueryResult<IBiography>.Failed());
                iProfileImage.Update(QueryResult<IImage>.Failed());
            }
            else
            {
                return true;
            }
            return false;
        }

        private void UpdateBiography(ILog aLog, Bio bio)
        {
            // An empty summary counts as missing, so the biography is Failed rather than Complete
            // with blank text.
            if (bio == null || string.IsNullOrEmpty(bio.Text))
            {
                aLog.Write("last.fm request failed to get biography\n");
                iBiography.Update(QueryResult<IBiography>.Failed());
            }
            else
            {
                iBiography.Update(QueryResult<IBiography>.Complete(bio));
            }
        }

        private void UpdateProfileImage(ILog aLog, List<Peldevio.Kazoo.Info.LastFm.Xml.Image> profileImages)
        {
            if(profileImages == null || profileImages.Count == 0)
            {
                aLog.Write("last.fm request failed to get profile image\n");
                iProfileImage.Update(QueryResult<IImage>.Failed());
            }
            else
            {
                // Starting from the first entry, the loop moves index to entry i when that entry
                // has a url and a larger size than the entry before it. It stops once the chosen
                // entry is Mega. Example: Small "a", Medium "b", Large "" picks Medium "b", since
                // the Large entry has no url.
                int index = 0;
                for(int i=1; i<profileImages.Count && profileImages[index].Size < Peldevio.Kazoo.Info.LastFm.Xml.ImageSize.Mega; i++)
                {
                    if (!String.IsNullOrEmpty(profileImages[i].Url) && profileImages[i].Size > profileImages[i-1].Size)
                    {
                        index = i;
                    }
                }
                
                // The loop never checks the first entry for a url, so when nothing later is
                // chosen, an empty url there still ends as Failed.
                if(String.IsNullOrEmpty(profileImages[index].Url))
                {
                    aLog.Write("last.fm request failed to get non-empty image\n");
                    iProfileImage.Update(QueryResult<IImage>.Failed());
                }
                else
                {
                    iProfileImage.Update(QueryResult<IImage>.Complete(profileImages[index]));
                }
            }
        }
    }
}
