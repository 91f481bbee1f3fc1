/*
 * Groups media items by the tags in their Type sequence: artist items first, then albums,
 * playlists, track lists, and everything else last. Each check reads the datum's Type sequence and
 * compares its elements with tags from the tag manager. Items in the same group compare equal, so
 * order within a group is left to the sort algorithm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.Tidal.MediaEndpoint
{
    internal class MediaDatumTypeComparer : IComparer<IMediaDatum>
    {
        private ITagManager iTagManager;

        public MediaDatumTypeComparer(ITagManager aTagManager)
        {
            iTagManager = aTagManager;
        }

        public int Compare(IMediaDatum x, IMediaDatum y)
        {
            return GetOrder(x).CompareTo(GetOrder(y));
        }

        /// <summary>
        /// Rank 0–4. The artist check must come before the album check, because an artist's Type
        /// also ends in the album tag.
        /// </summary>
        private int GetOrder(IMediaDatum aDatum)
        {
            if (IsValid(aDatum))
            {
                if (IsArtist(aDatum))
                {
                    return 0;
                }
                else if (IsAlbum(aDatum))
                {
                    return 1;
                }
                else if (IsPlaylist(aDatum))
                {
                    return 2;
                }
                else if (IsTrackList(aDatum))
                {
                    return 3;
                }
            }

            // Not valid - push to back of list
            return 4;
        }

        /// <summary>
        /// True when the Type is non-empty and matches one of the four shapes. An unmatched shape
        /// therefore ranks 4.
        /// </summary>
        private bool IsValid(IMediaDatum aDatum)
        {
            return HasValidType(aDatum) &&
                (IsAlbum(aDatum) ||
                IsArtist(aDatum) ||
                IsPlaylist(aDatum) ||
                IsTrackList(aDatum));
        }

        private bool HasValidType(IMediaDatum aDatum)
        {
            return  aDatum != null &&
                    aDatum.Type != null &&
                    aDatum.Type.Any();
        }

        /// <summary>
        /// An album is a Type ending in the album tag that is not the artist shape. For example,
        /// [Album] is an album, while [Artist, Album] is an artist.
        /// </summary>
        private bool IsAlbum(IMediaDatum aDatum)
        {
            return  HasValidType(aDatum) &&
                    !IsArtist(aDatum) && 
                    aDatum.Type.Last() == iTagManager.Audio.Album;
        }

        /// <summary>
        /// Requires at least two elements, with the artist tag second-to-last and the album tag
        /// last. Count() and ElementAt enumerate the sequence, which may walk it more than once.
        /// </summary>
        private bool IsArtist(IMediaDatum aDatum)
        {
            return  HasValidType(aDatum) &&
                    aDatum.Type.Count() >= 2 &&
                    aDatum.Type.ElementAt(aDatum.Type.Count() - 2) == iTagManager.Audio.Artist &&
                    aDatum.Type.Last() == iTagManager.Audio.Album;
        }

        private bool IsPlaylist(IMediaDatum aDatum)
        {
            return  HasValidType(aDatum) &&
                    aDatum.Type.Last() == iTagManager.Playlist.Playlist;
        }

        /// <summary>
        /// Only a Type of exactly one element equal to the title tag counts. [Artist, Title] fails
        /// the count check and ranks 4.
        /// </summary>
        private bool IsTrackList(IMediaDatum aDatum)
        {
            return  HasValidType(aDatum) &&
                    aDatum.Type.Count() == 1 &&
                    aDatum.Type.Single() == iTagManager.Audio.Title;
        }
    }
}
