/*
 * Describes a paged result set: Total gives its size, and Read delivers the items starting at an
 * index through separate callbacks for data, errors and changes to the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IFragment<T>
    {
        uint Index { get; }

        IEnumerable<T> Data { get; }
    }

    public interface ISnapshot<T>
    {
        uint Total { get; }

        void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IFragment<T>> aCallback, Action<Exception> aErrorCallback, Action aModifiedCallback);
    }
}
