/*
 * Binds one media query to a session model. Each controller opens a recoverable session on the
 * endpoint as soon as it is constructed. GenerateSnapshot then issues the query its subclass
 * defines: a tag listing, a browse of one datum, a tag-and-value link, or a search. Snapshots the
 * session produces are pushed into the model through UpdateSnapshot, and failures go to the error
 * callback given at construction. Dispose releases the session but leaves the model alone.
 */
using System;
using System.Reactive.Linq;
using CyreTro.Os.App;

namespace Kazoo.Core.Controllers
{
    using MediaDatum = IMediaDatum;

    abstract public class SessionController : IDisposableSessionController
    {
        private readonly IUpdateableSessionModel<MediaDatum> iModel;
        private readonly RecoverableSession iSession;

        public SessionController(string aId, IUpdateableSessionModel<MediaDatum> aModel, IProxyMediaEndpoint aEndpoint, string[] aLocale)
        {
            iModel = aModel;
            // The session exists from construction until Dispose, whether or not GenerateSnapshot
            // is ever called.
            iSession = aEndpoint.CreateRecoverableSession(aId, aLocale, 3);
        }

        public void Dispose()
        {
            iSession.Dispose();
        }

        /// <summary>
        /// Exposed to subclasses as the interface type, which is all they need to issue queries.
        /// </summary>
        protected IRecoverableSession Session
        {
            get
            {
                return iSession;
            }
        }

        /// <summary>
        /// Passed as the result callback of every query below, so each snapshot the session
        /// delivers replaces the model's current one.
        /// </summary>
        protected void UpdateSnapshot(IWatchableSnapshot<MediaDatum> aSnapshot)
        {
            iModel.UpdateSnapshot(aSnapshot);
        }

        /// <summary>
        /// Each subclass maps this onto exactly one session query, using the values stored by its
        /// constructor.
        /// </summary>
        abstract public void GenerateSnapshot();
    }

    public class SessionListController : SessionController
    {
        private readonly ITag iTag;
        /// <summary>
        /// Receives query failures; the snapshot callback is not invoked by this code for them.
        /// </summary>
        private readonly Action<AggregateException> error;

        public SessionListController(string aId, IUpdateableSessionModel<MediaDatum> aModel, IProxyMediaEndpoint aEndpoint, ITag aTag, string[] aLocale, Action<AggregateException> error)
            : base(aId, aModel, aEndpoint, aLocale)
        {
            iTag = aTag;
            this.error = error;
        }

        override public void GenerateSnapshot()
        {
            Session.List(iTag, UpdateSnapshot, error);
        }
    }

    public class SessionBrowseController : SessionController
    {
        private readonly MediaDatum iDatum;
        private readonly Action<AggregateException> error;

        public SessionBrowseController(string aId, IUpdateableSessionModel<MediaDatum> aModel, IProxyMediaEndpoint aEndpoint, MediaDatum aDatum, string[] aLocale, Action<AggregateException> error)
            : base(aId, aModel, aEndpoint, aLocale)
        {
            iDatum = aDatum;
            this.error = error;
        }

        override public void GenerateSnapshot()
        {
            Session.Browse(iDatum, UpdateSnapshot, error);
        }
    }

    public class SessionLinkController : SessionController
    {
        private readonly ITag iTag;
        private readonly string iValue;
        private readonly Action<AggregateException> error;

        public SessionLinkController(string aId, IUpdateableSessionModel<MediaDatum> aModel, IProxyMediaEndpoint aEndpoint, ITag aTag, string aValue, string[] aLocale, Action<AggregateException> error)
            : base(aId, aModel, aEndpoint, aLocale)
        {
            iTag = aTag;
            iValue = aValue;
            this.error = error;
        }

        override public void GenerateSnapshot()
        {
            Session.Link(iTag, iValue, UpdateSnapshot, error);
        }
    }

    public class SessionSearchController : SessionController
    {
        /// <summary>
        /// Defaults to false, so only the tag-less constructor sets it, and it decides which Search
        /// overload is used.
        /// </summary>
        private readonly bool iNoTag;
        private readonly ITag iTag;
        private readonly string iValue;
        private readonly Action<AggregateException> error;

        /// <summary>
        /// Leaves iTag null; iNoTag ensures the tagged overload is never reached with that null.
        /// </summary>
        public SessionSearchController(string aId, IUpdateableSessionModel<MediaDatum> aModel, IProxyMediaEndpoint aEndpoint, string aValue, string[] aLocale, Action<AggregateException> error)
            : base(aId, aModel, aEndpoint, aLocale)
        {
            iNoTag = true;
            iValue = aValue;
            this.error = error;
        }

        public SessionSearchController(string aId, IUpdateableSessionModel<MediaDatum> aModel, IProxyMediaEndpoint aEndpoint, ITag aTag, string aValue, string[] aLocale, Action<AggregateException> error)
            : base(aId, aModel, aEndpoint, aLocale)
        {
            iTag = aTag;
            iValue = aValue;
            this.error = error;
        }

        override public void GenerateSnapshot()
        {
            // A controller built with just a value of "x" searches by that value alone, while one
            // built with a tag restricts the same search to that tag.
            if (iNoTag)
                Session.Search(iValue, UpdateSnapshot, error);
            else
                Session.Search(iTag, iValue, UpdateSnapshot, error);
        }
    }
} // namespace Kazoo.Core.Controllers
