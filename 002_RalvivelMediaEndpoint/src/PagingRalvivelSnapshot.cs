using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Ralvivel.Objects;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using Action = System.Action;

namespace Ralvivel.MediaEndpoint
{
    /// <summary>
    /// Serves a collection's entries by index, using the entries already held first and fetching
    /// the rest through the collection's paging URL.
    /// </summary>
    class PagingRalvivelSnapshot : ISnapshot<IMediaDatum>
    {
        public enum Mode
        {
            Range,
            PageBased,
        }

        /// <summary>
        /// Placeholder in the paging URL, replaced by either "start-count" or a page number.
        /// </summary>
        const string kPageParam = ":value:";

        private readonly Mode pagingMode;
        private readonly IRalvivelClient client;
        private readonly IRalvivelObjectCollection collection;
        private readonly Func<IRalvivelObject, int, IMediaDatum> itemFactory;

        public PagingRalvivelSnapshot(IRalvivelClient client, IRalvivelObjectCollection collection, Func<IRalvivelObject, int, IMediaDatum> itemFactory, Mode pagingMode = Mode.Range)
        {
            this.client = client;
            this.pagingMode = pagingMode;
            this.collection = collection;
            this.itemFactory = itemFactory;

            // Total comes from the collection's reported size, not from the entries actually held.
            Total = collection.CollectionDetails.Size;
        }

        private uint RalvivelPageSize
        {
            get { return collection.CollectionDetails.Limit; }
        }

        private string BasePagingUrl
        {
            get { return collection.Pagination.Details.BaseUrl; }
        }

        // Ralvivel starts at page 1, not 0.
        private IReadOnlyList<uint> AvailablePageNumbers
        {
            get { return collection.Pagination.Details.AvailablePages; }
        }

        public uint Total { get; }

        public string ETag { get { return string.Empty; } }

        public void Read(uint index, uint count, CancellationToken cancellationToken, Action<IFragment<IMediaDatum>> callback, Action<Exception> errorCallback, Action modifiedCallback)
        {
            switch (pagingMode)
            {
                case Mode.Range:
                    this.ReadRangeBased(index, count, cancellationToken, callback, errorCallback, modifiedCallback);
                    break;

                case Mode.PageBased:
                default:
                    this.ReadFromPages(index, count, cancellationToken, callback, errorCallback, modifiedCallback);
                    break;
            }
        }

        /// <summary>
        /// async void: failures reach the caller only through errorCallback, and a cancelled fetch
        /// reports nothing at all.
        /// </summary>
        private async void ReadRangeBased(uint index, uint count, CancellationToken cancellationToken, Action<IFragment<IMediaDatum>> callback, Action<Exception> errorCallback, Action modifiedCallback)
        {
            var startingIndex = index;
            var itemCountToRequest = count;
            var resultingItems = new List<IMediaDatum>((int)itemCountToRequest);

            // Caps the request at the number of items the published pages can hold, e.g. 3 pages
            // of 25 give 75.
            var availableItems = (uint)AvailablePageNumbers.Count * RalvivelPageSize;
            itemCountToRequest = Math.Min(itemCountToRequest, availableItems);

            // Takes the capped count, so the held entries never supply more items than the cap.
            resultingItems.AddRange(collection.Entries
                .Skip((int)startingIndex)
                .Take((int)itemCountToRequest)
                .Select((x, i) =>
                {
                    var itemIndex = i + startingIndex;
                    return itemFactory(x, (int)itemIndex);
                }));

            var actualStartIndex = startingIndex + (uint)resultingItems.Count;
            var remainingCount = itemCountToRequest - (uint)resultingItems.Count;
            var usedNumberOfCachedItems = resultingItems.Count;
            var usedCachedItems = usedNumberOfCachedItems > 0;
            var hasMoreToFetch = remainingCount != 0;

            // signal an early completion since we have that data right at hand
            if (usedCachedItems)
            {
                // Pads with nulls so the early fragment covers the whole requested range, e.g. 10
                // held of 25 asked gives 15 nulls.
                if (hasMoreToFetch)
                    resultingItems.AddRange(Enumerable.Repeat<IMediaDatum>(null, (int)remainingCount)); // pad remainder

                callback(new Fragment<IMediaDatum>(index, resultingItems));
            }

            if (!hasMoreToFetch)
                return;

            // The range is written as "start-count", e.g. index 10 with 15 remaining gives
            // "10-15".
            var requestUrl = BasePagingUrl.Replace(kPageParam, string.Format("{0}-{1}", actualStartIndex, remainingCount));

            try
            {
                var response = await client.GetContainerContents(requestUrl, cancellationToken);

                var browsableItem = response.AsBrowsable();
                Do.Assert(browsableItem != null, "Ralvivel snapshot trying to browse something that isn't browsable.");

                if (browsableItem.BrowseContent == null || browsableItem.BrowseContent.Entries == null)
                {
                    errorCallback(new Exception("Failed to page into: " + requestUrl));
                }
                else
                {
                    var remainingItems = new List<IMediaDatum>((int)count);

                    // Re-sends the held items ahead of the fetched ones so the second fragment
                    // also starts at index.
                    if (usedCachedItems)
                        remainingItems.AddRange(resultingItems.Take(usedNumberOfCachedItems));

                    remainingItems.AddRange(browsableItem.BrowseContent.Entries.Select((x, i) =>
                    {
                        var itemIndex = i + actualStartIndex;
                        return itemFactory(x, (int)itemIndex);
                    }));

                    callback(new Fragment<IMediaDatum>(index, remainingItems));
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                errorCallback(e.GetBaseException());
            }
        }

        /// <summary>
        /// Fetches every page touched by the range, concatenates them in request order, then trims
        /// the result to the range.
        /// </summary>
        private async void ReadFromPages(uint index, uint count, CancellationToken cancellationToken, Action<IFragment<IMediaDatum>> callback, Action<Exception> errorCallback, Action modifiedCallback)
        {
            // Ralvivel appears to calculate the total based on a full set of available pages. The pages we receive
            // containers share, may be full, but if the setup is configured to only serve a subset of this, it's
            // up to us to do our own thing here.

            var requestedPageNumbers = new HashSet<uint>();

            // Steps by page size from the start of index's page, so a range that starts partway
            // through a page also gets its last page, e.g. index 20, count 10, size 25 yields pages
            // 1 and 2.
            var startIndex = index - index % RalvivelPageSize;
            var stopIndex = index + count;

            while (startIndex < stopIndex)
            {
                // Page numbers are 1-based: with size 25, index 30 maps to page 2.
                requestedPageNumbers.Add((startIndex / RalvivelPageSize) + 1);
                startIndex += RalvivelPageSize;
            }

            // Make sure the page requests we have to make intersect the pages that have been published to us.
            requestedPageNumbers.IntersectWith(AvailablePageNumbers);

            // Now that we know which pages we have to collect, organise the correct request addresses for them.
            int insertionIndex = 0;
            Task<IReadOnlyList<IRalvivelObject>>[] fetchTasks = new Task<IReadOnlyList<IRalvivelObject>>[requestedPageNumbers.Count];
            foreach (var page in requestedPageNumbers)
                fetchTasks[insertionIndex++] = GetFetchTaskFor(page, cancellationToken);

            // Await until we have all the pages we require
            try
            {
                await Task.WhenAll(fetchTasks);

                // Linearise all the items the pages have resulted in.
                var resultingItems = new List<IRalvivelObject>();
                for (int i = 0; i < fetchTasks.Length; ++i)
                    resultingItems.AddRange(fetchTasks[i].Result);

                // Callback with the pages we retrieved (limiting to the total that was requested).
                callback(new Fragment<IMediaDatum>(index, resultingItems.Skip((int)(index % RalvivelPageSize)).Take((int)count).Select((x, i) =>
                {
                    var globalizedIndex = i + index;
                    return itemFactory(x, (int)globalizedIndex);
                })));
            }
            catch (Exception e)
            {
                errorCallback(e.GetBaseException());
            }
        }

        /// <summary>
        /// Maps a page number to a task returning that page's entries.
        /// </summary>
        private Task<IReadOnlyList<IRalvivelObject>> GetFetchTaskFor(uint pageNumber, CancellationToken cancellationToken)
        {
            // Page '1' is any initial collection of items which don't require any paging, they just are.
            if (pageNumber == 1)
                return Task.FromResult(this.collection.Entries);

            // Otherwise we have to construct the paging request, ask for it, then convert the resulting
            // task from the fetch into just the item entries.
            var pageUrl = BasePagingUrl.Replace(kPageParam, pageNumber.ToString());
            return this.client.GetContainerContents(pageUrl, cancellationToken)
                .ContinueWith((t) =>
                {
                    if (t.IsFaulted)
                        throw t.Exception.GetBaseException();

                    var browsableItem = t.Result.AsBrowsable();
                    Do.Assert(browsableItem != null, "Ralvivel snapshot trying to browse something that isn't browsable.");

                    if (browsableItem.BrowseContent == null || browsableItem.BrowseContent.Entries == null)
                    {
                        throw new Exception("Failed to page into: " + pageUrl);
                    }
                    else
                    {
                        return browsableItem.BrowseContent.Entries;
                    }
                }, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }
    }
}
