/*
 * Contract of a radio station: text fields, images, actions, its place and language tags, playable
 * streams and the networks it belongs to.
 */
using System.Collections.Generic;

namespace Ralvivel.Objects {
    public interface IRadio : IRalvivelObject {
        string Title { get; }
        string Url { get; }
        string Description { get; }
        string Slogan { get; }
        IReadOnlyList<IImage> Images { get; }
        IReadOnlyList<IAction> Actions { get; }
        IPlace Place { get; }
        ILanguage Language { get; }
        IReadOnlyList<IStream> Streams { get; }
        IReadOnlyList<INetwork> Networks { get; }
    }
}
