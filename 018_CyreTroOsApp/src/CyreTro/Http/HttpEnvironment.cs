/*
 * Wraps an OWIN environment dictionary for request routing. HttpEnvironment splits the request
 * path into unescaped segments, and the extension methods read or write the standard owin.* keys
 * through the indexer. Skip produces an HttpEnvironmentSkip over the same dictionary with the
 * first segment dropped and owin.RequestPath rewritten, so routers can pass the remaining path
 * down one level at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyreTro.Http
{
    public class HttpEnvironment : IHttpEnvironment
    {
        private readonly IDictionary<string, object> iEnvironment;
        private readonly IEnumerable<string> iPath;

        public HttpEnvironment(IDictionary<string, object> aEnvironment)
        {
            iEnvironment = aEnvironment;
            // The path string is read now, but SplitPath is lazy: splitting happens on each
            // enumeration of Path, and a missing path fails only at that point.
            iPath = SplitPath(iEnvironment["owin.RequestPath"] as string);
        }

        /// <summary>
        /// Splits on '/', drops empty segments and unescapes each one, so "/music/A%20B//x" gives
        /// "music", "A B", "x".
        /// </summary>
        private IEnumerable<string> SplitPath(string aPath)
        {
            string[] split = aPath.Split(new char[] { '/' });
            foreach (string segment in split)
            {
                if (segment.Length > 0)
                {
                    yield return Uri.UnescapeDataString(segment);
                }
            }
        }

        public IEnumerable<string> Path
        {
			get{ return iPath; }
        }

        /// <summary>
        /// A null key returns the whole dictionary; Environment() relies on this to reach the raw
        /// data.
        /// </summary>
        public object this[string aKey]
        {
            get
            {
                if (aKey != null)
                {
                    return iEnvironment[aKey];
                }
                return iEnvironment;
            }
            set
            {
                iEnvironment[aKey] = value;
            }
        }
    }

    public static class HttpEnvironmentExtensions
    {
        public static IHttpEnvironment Skip(this IHttpEnvironment aEnvironment)
        {
            return new HttpEnvironmentSkip(aEnvironment);
        }

		/// <summary>
		/// These getters use "as", so a value of the wrong type reads as null.
		/// </summary>
		public static string Method(this IHttpEnvironment aEnvironment)
		{
			return aEnvironment["owin.RequestMethod"] as string;
		}

		public static string Scheme(this IHttpEnvironment aEnvironment)
		{
			return aEnvironment["owin.RequestScheme"] as string;
		}

		public static string Query(this IHttpEnvironment aEnvironment)
		{
			return aEnvironment["owin.RequestQueryString"] as string;
		}

		public static IDictionary<string, string[]> RequestHeaders(this IHttpEnvironment aEnvironment)
		{
			return aEnvironment["owin.RequestHeaders"] as IDictionary<string, string[]>;
		}

		public static string RequestProtocol(this IHttpEnvironment aEnvironment)
		{
			return aEnvironment["owin.RequestProtocol"] as string;
		}

		public static Stream RequestBody(this IHttpEnvironment aEnvironment)
		{
			return aEnvironment["owin.RequestBody"] as Stream;
		}

		/// <summary>
		/// Uses a direct cast, so a missing status code or a non-int value throws instead of giving
		/// a default.
		/// </summary>
		public static int StatusCode(this IHttpEnvironment aEnvironment)
		{
			return (int)aEnvironment["owin.ResponseStatusCode"];
		}
	    
		public static void SetStatusCode(this IHttpEnvironment aEnvironment, int aValue)
		{
			aEnvironment["owin.ResponseStatusCode"] = aValue;
		}

		public static string ReasonPhrase(this IHttpEnvironment aEnvironment)
		{
			return aEnvironment["owin.ResponseReasonPhrase"] as string;
		}

		public static void SetReasonPhrase(this IHttpEnvironment aEnvironment, string aValue)
		{
			aEnvironment["owin.ResponseReasonPhrase"] = aValue;
		}

		public static string ResponseProtocol(this IHttpEnvironment aEnvironment)
		{
			return aEnvironment["owin.ResponseProtocol"] as string;
		}
	    
		public static void SetResponseProtocol(this IHttpEnvironment aEnvironment, string aValue)
		{
			aEnvironment["owin.ResponseProtocol"] = aValue;
		}

		public static IDictionary<string, string[]> ResponseHeaders(this IHttpEnvironment aEnvironment)
		{
			return aEnvironment["owin.ResponseHeaders"] as IDictionary<string, string[]>;
		}

		public static Stream ResponseBody(this IHttpEnvironment aEnvironment)
		{
			return aEnvironment["owin.ResponseBody"] as Stream;
		}

		/// <summary>
		/// Also a direct cast, so a null or non-token value throws.
		/// </summary>
		public static System.Threading.CancellationToken CancellationToken(this IHttpEnvironment aEnvironment)
		{
			return (System.Threading.CancellationToken)aEnvironment["owin.CallCancelled"];
		}

        public static IDictionary<string, object> Environment(this IHttpEnvironment aEnvironment)
        {
            return aEnvironment[null] as IDictionary<string, object>;
        }
    }

    /// <summary>
    /// Path view one segment deeper that shares the parent's dictionary, so writes through either
    /// one are seen by both.
    /// </summary>
    class HttpEnvironmentSkip : IHttpEnvironment
    {
		private readonly IDictionary<string,object> iEnvironment;
        private readonly IEnumerable<string> iPath;
        
		public HttpEnvironmentSkip( IHttpEnvironment aEnvironment )
		{
            iEnvironment = aEnvironment.Environment();
            // Writing RequestPath changes the shared dictionary, so the parent's owin.RequestPath
            // changes too, while its Path keeps the string it captured. Segments are joined
            // unescaped and without a leading slash, so "api","items","3" becomes "items/3".
            iPath = aEnvironment.Path.Skip( 1 );
            iEnvironment["owin.RequestPath"] = String.Join("/", iPath);
		}

		public IEnumerable<string> Path
		{ 
			get { return iPath; }
		}

		public object this[string aKey]
		{
			get
			{
				if ( aKey != null )
				{
					return iEnvironment[ aKey ];
				}
				return iEnvironment;
			}
			set
			{
				iEnvironment[ aKey ] = value;
			}
		}
	}
}
