/*
 * Declares the read models a client sees for catalogue data: tracks, albums, artists, playlists,
 * record labels, artwork and browse roots, plus enums to pick artwork size and filter album kinds.
 * Tracks and albums share IStreamable for their streaming flags. The track, album, artist,
 * playlist and browse-root models each expose two ArtworkUri forms, one by named resolution and
 * one by pixel size, so callers can ask for either a preset or an exact size. Tracks, albums,
 * artists and playlists carry a nullable FavouritedAt, and values are exposed through getters
 * except where set is declared.
 */
using CyreTro.MediaEndpoint.Support;
using System;
using System.Collections.Generic;

namespace CyreTro.Tidal
{
    public enum EArtworkResolution
    {
        Low,
        Medium,
        High,
    };

    public enum EAlbumTypeFilter
    {
        /// <summary>
        /// ALL is pinned to 0, so a default-initialised EAlbumTypeFilter is ALL, and the others
        /// follow as 1, 2 and 3.
        /// </summary>
        ALL=0,
        ALBUMS,
        EPSANDSINGLES,
        COMPILATIONS
    }

    public interface IContributor
    {
        string Name { get; set; }
        uint Id { get; set; }
    }

    public interface IContributorEntry
    {
        string Type { get; set; }
        /// <summary>
        /// Contributors is a concrete List of Contributor rather than of IContributor, so
        /// implementers must supply that class.
        /// </summary>
        List<Contributor> Contributors { get; set; }
    }


    public interface IStreamable
    {
        bool StreamReady { get; set; }
        string StreamStartDate { get; set; }
        bool AllowStreaming { get; set; }
        bool PremiumStreamingOnly { get; set; }
    }

    public interface ITrack : IStreamable
    {
        uint Id { get; }
        string Title { get; }
        uint Duration { get; }
        uint TrackNumber { get; }
        uint VolumeNumber { get; }
        string Version { get; }
        uint Popularity { get; }
        string Copyright { get; }
        string Description { get; }
        string Url { get; }

        // sales info
        string SalesStartDate { get; }
        bool SalesReady { get; }
        bool AlbumOnly { get; }
        string PriceCode { get; }

        IRecordLabel RecordLabel { get; }
        string AlbumName { get; }
        string ArtistName { get; }

        // Artwork
        string ArtworkUri(EArtworkResolution aResolution = EArtworkResolution.High);
        string ArtworkUri(uint aWidth, uint aHeight);

        // Favourites
        DateTime? FavouritedAt { get; }
    }

    public interface IAlbum : IStreamable
    {
        uint Id { get; }
        string Title { get; }
        uint Duration { get; }
        uint NumberOfTracks { get; }
        uint NumberOfVolumes { get; }
        DateTime? ReleaseDate { get; }
        string Copyright { get; }
        string Type { get; }
        string Url { get; }
        string ReleaseYear { get; }
        string AlbumCover { get; }
        uint PartialNumberOfTracks { get; }
        string Genre { get; }

        // sales info
        string SalesStartDate { get; }
        bool SalesReady { get; }
        bool AlbumOnly { get; }
        bool TrackOnly { get; }
        string PriceCode { get; }

        string Cover { get; }
        /// <summary>
        /// Callers through the interface get High when no resolution is passed. The default comes
        /// from this declaration, so an implementation declared without one still receives High
        /// when reached via the interface.
        /// </summary>
        string ArtworkUri(EArtworkResolution aArtworkResolution = EArtworkResolution.High);
        string ArtworkUri(uint aWidth, uint aHeight);
        string ArtistName { get; }
        uint ArtistId { get; }
        IRecordLabel RecordLabel { get; }

        // Favourites
        DateTime? FavouritedAt { get; }
    }

    public interface IArtist
    {
        uint Id { get; }
        string Name { get; }
        string Url { get; }

        bool HasArtwork { get; }
        string ArtworkUri(EArtworkResolution aResolution = EArtworkResolution.High);
        string ArtworkUri(uint aWidth, uint aHeight);
        /// <summary>
        /// Artwork beyond the primary image; each entry builds its own URI for a requested width
        /// and height.
        /// </summary>
        IEnumerable<IArtwork> AdditionalArtwork { get; }

        // Favourites
        DateTime? FavouritedAt { get; }
    }

    public interface IArtistBiography
    {
        string Text { get; set; }
        string Source { get; set; }
        string Summary { get; set; }
        DateTime LastUpdated { get; set; }
    }

    public interface IRecordLabel
    {
        uint Id { get; }
        string Name { get; }
        uint SubLabelId { get; }
        string SubLabelName { get; }
        uint ProviderId { get; }
        string ProviderName { get; }
    }

    public interface IArtwork
    {
        string GetUri(uint aWidth, uint aHeight);
    }

    public interface IPlaylist
    {
        uint Id { get; }
        string Uuid { get; }
        string Title { get; set; }
        uint NumberOfTracks { get; }
        uint CreatorId { get; }
        string Description { get; set; }
        uint Duration { get; }
        bool HasArtwork { get; }
        /// <summary>
        /// LastUpdated and Created are nullable, so a playlist can lack either timestamp.
        /// </summary>
        DateTime? LastUpdated { get; }
        DateTime? Created { get; }
        string Type { get; }
        bool IsPublicPlaylist { get; }
        string Url { get; }

        string ArtworkUri(EArtworkResolution aResolution);
        /// <summary>
        /// Unlike the other models, the sized form takes an isSquare flag that defaults to true.
        /// The resolution form has no default value, so playlist callers must always name a
        /// resolution.
        /// </summary>
        string ArtworkUri(uint aWidth, uint aHeight, bool isSquare = true);

        // Favourites
        DateTime? FavouritedAt { get; }
    }

    public interface IBrowseRoot
    {
        string Name { get; }
        string Path { get; }
        string RootType { get; }
        bool HasPlaylists { get; }
        bool HasArtists { get; }
        bool HasAlbums { get; }
        bool HasTracks { get; }

        string ArtworkUri(EArtworkResolution aArtworkResolution);
        string ArtworkUri(uint aWidth, uint aHeight);
    }
}
