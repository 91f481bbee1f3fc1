/*
 * Shows the feed's current news item as a modal web page, and closes itself when the feed reports
 * no current item. The constructor watches the feed's current item. Each value that is present
 * rebuilds Url with a fresh query parameter appended. The close command logs and closes. The
 * acknowledge command marks the stored item as acknowledged, then runs the close command. Dispose
 * stops the watcher once, and later calls do nothing.
 */
using System;
using System.Windows.Input;
using CyreTro.Os.App;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using Kazoo.Core.ViewModels.Types;
using Kazoo.Core.Models.Newsfeed;

namespace Kazoo.Core
{
    public class NewsItemViewModel : SuspendableMvxViewModel, IDisposable, IModalViewModel
    {
        /// <summary>
        /// Watcher on the newsfeed's current item; it is kept so Dispose can stop it.
        /// </summary>
        private readonly IDisposable iWatcher;
        private IModel iModel;
        private string iUrl;
        /// <summary>
        /// The item most recently reported by the watcher; CommandAcknowledgeAndClose acknowledges
        /// this one.
        /// </summary>
        private IModelNewsItem iNewsItem;

        public NewsItemViewModel(IModel aModel)
        {
            this.iModel = aModel;

            this.iWatcher = this.iModel.Newsfeed.Current.CreateWatcher(current =>
            {
                this.iNewsItem = current.Value;

                if (current.HasValue)
                {
                    var uri = this.iNewsItem.Uri;
                    var urlParamDelimiter = uri.IndexOf("?") == -1 ? "?" : "&";
                    this.Url = string.Format("{0}{1}dontcache={2}", uri, urlParamDelimiter, Guid.NewGuid());
                }
                else
                {
                    this.Close(this);
                }
            });
        }

        public void Init()
        {
        }

        public ICommand CommandClose
        {
            get
            {
                return new MvxCommand(() =>
                {
                    this.iModel.Log.Write("NewsItemViewModel: CommandClose");
                    this.Close(this);
                });
            }
        }

        public ICommand CommandAcknowledgeAndClose
        {
            get
            {
                return new MvxCommand(() =>
                {
                    this.iModel.Log.Write("NewsItemViewModel: CommandAcknowledge");
                    this.iModel.Newsfeed.Acknowledge(this.iNewsItem);
                    // Goes through CommandClose so this close is logged as well.
                    this.CommandClose.Execute(null);
                });
            }
        }

        public string Url
        {
            get
            {
                return this.iUrl;
            }
            set
            {
                // Bindings are notified only when the value really changes.
                if (this.iUrl != value)
                {
                    this.iUrl = value;
                    this.RaisePropertyChanged(() => this.Url);
                }
            }
        }

        private bool disposed = false;

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does work, and the flag makes a second Dispose a no-op.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                if (!this.disposed)
                {
                    this.disposed = true;
                    this.iWatcher.Dispose();
                }
            }
        }
    }
}
