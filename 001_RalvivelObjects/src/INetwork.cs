/*
 * Contract of a radio network object: name, description and images.
 */
using System.Collections.Generic;

namespace Ralvivel.Objects {
    public interface INetwork : IRalvivelObject {
        string Name { get; }
        string Description { get; }
        IReadOnlyList<IImage> Images { get; }
    }
}
