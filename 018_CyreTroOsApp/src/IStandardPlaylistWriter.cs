/*
 * Lists the playlist operations a room offers, each returning a task, with single and batch
 * overloads for the play, delete and reorder commands. Presets name items already in the playlist,
 * while datums name media to be added. TracksMax is exposed as an unsigned count.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Plays media data through a room's playlist (now, next, later, from here) and edits the playlist.
    /// </summary>
    public interface IStandardPlaylistWriter
    {
        uint TracksMax { get; }

        Task Play(IMediaDatum aDatum);
        Task Play(IEnumerable<IMediaDatum> aDatums);
        Task PlayNext(IMediaDatum aDatum);
        Task PlayNext(IEnumerable<IMediaDatum> aDatums);
        Task PlayLater(IMediaDatum aDatum);
        Task PlayLater(IEnumerable<IMediaDatum> aDatums);
        Task PlayFromHere(IEnumerable<IMediaDatum> aDatumsToPlayFrom, IEnumerable<IMediaDatum> aPriorDatumsFromParentCollection);
        Task Delete(IMediaPreset aPreset);
        Task Delete(IEnumerable<IMediaPreset> aPresets);
        Task DeleteAll();
        Task Reorder(IMediaPreset aAfterPreset, IMediaPreset aPreset);
        Task Reorder(IMediaPreset aAfterPreset, IEnumerable<IMediaPreset> aPresets);
    }
}
