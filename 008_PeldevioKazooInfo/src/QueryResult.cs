/*
 * Carries a query's state and result as one pair fixed at construction. InProgress and Failed hold
 * default(T), which is null for the reference types used here, and only Complete carries a value.
 */
namespace Peldevio.Kazoo.Info
{
    public enum EQueryState
    {
        eInProgress,
        eComplete,
        eFailed
    }

    public interface IQueryResult<T>
    {
        EQueryState State { get; }
        T Result { get; }
    }

    public class QueryResult<T> : IQueryResult<T>
    {
        public static QueryResult<T> InProgress()
        {
            return new QueryResult<T>(EQueryState.eInProgress, default(T));
        }

        public static QueryResult<T> Complete(T result)
        {
            return new QueryResult<T>(EQueryState.eComplete, result);
        }

        public static QueryResult<T> Failed()
        {
            return new QueryResult<T>(EQueryState.eFailed, default(T));
        }

        /// <summary>
        /// The public constructor accepts any pairing, such as eFailed with a value; only the
        /// factory methods pair state and result as above.
        /// </summary>
        public QueryResult(EQueryState aState, T aResult)
        {
            State = aState;
            Result = aResult;
        }

        public EQueryState State { get; private set; }
        public T Result { get; private set; }
    }
}
