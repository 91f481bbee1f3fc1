/*
 * Adapts the application's injected services to the ISupport interface, mostly by forwarding each
 * member to one collaborator. Logging goes to the application log, threading to the watchable
 * thread, and tracking and exception reports to the analytics object. The constructor creates a
 * SupportMediaNetwork and owns it: Dispose, Suspend and Resume are passed straight to it, and
 * MediaNetwork exposes it. Some members return null or throw, so callers must handle those cases
 * for the image, HTTP server, localisation, folder-watching and host services.
 */
using System;
using System.Collections.Generic;
using CyreTro.Net.Core;
using CyreTro.Os.App;
using CyreTro.Xen;
using Peldevio;
using CyreTro.Os.Support;
using CyreTro.Tcp;
using CyreTro.Http;
namespace Kazoo.Core
{
	public class KazooSupport : ISupport
	{
		readonly meldaTo.ILog iLog;
		readonly IWatchableThread iThread;

		readonly SupportMediaNetwork iSupportMediaNetwork;
		readonly string iDataRoot;
		readonly string iAppRoot;
		readonly IHttpFrameworkFactory iHttpFrameworkFactory;
		readonly IHttpWatchdogFactory iHttpWatchdogFactory;
		readonly ITcpServerFactory iTcpServerFactory;
		readonly IFileSystem iFileSystem;
		readonly string iMachineName;

		readonly IAnalyticsSupport analytics;

		/// <summary>
		/// Only the logger's AppLog is kept here; its NetLog goes to the media network, so network
		/// messages and application messages end up in different logs.
		/// </summary>
		public KazooSupport(IWatchableThread aThread, IAppSettings aSettings, Logger aLogger, Version aVersion, ISystemInfo aSystemInfo, IFileSystem aFileSystem, IHttpFrameworkFactory aHttpFrameworkFactory, IHttpWatchdogFactory aHttpWatchdogFactory, ITcpServerFactory aTcpServerFactory, string aDataRoot, string aAppRoot, IAnalyticsSupport analytics)
		{
			iLog = aLogger.AppLog;
			iThread = aThread;
			iDataRoot = aDataRoot;
			iAppRoot = aAppRoot;
			iFileSystem = aFileSystem;
			iHttpFrameworkFactory = aHttpFrameworkFactory;
			iHttpWatchdogFactory = aHttpWatchdogFactory;
			iTcpServerFactory = aTcpServerFactory;
			this.analytics = analytics;
			// Any exception while reading the computer name is swallowed, and MachineName then
			// reports "Unknown" rather than failing construction.
			try
			{
				iMachineName = aSystemInfo.ComputerName;
			}
			catch
			{
				iMachineName = "Unknown";
			}
			// Created after every other field is assigned; constructing it creates the network
			// library and schedules the first subnet scan on aThread.
			iSupportMediaNetwork = new SupportMediaNetwork(aThread, aSettings, aLogger.NetLog, aSystemInfo, aVersion);

		}

		public void Dispose()
		{
			iSupportMediaNetwork.Dispose();
		}

		public JsonValue SystemUpdate()
		{
			throw new NotImplementedException();
		}

		public JsonValue SystemUpdateInfo()
		{
			throw new NotImplementedException();
		}

		public void WatchdogFired(string aType)
		{
			throw new NotSupportedException();
		}

		public IImagingHelper ImagingHelper
		{
			get
			{
				return null;
			}
		}

		public void Track(string aId, IDictionary<string, string> aData)
		{
			analytics.Track(aId, aData);
		}

		/// <summary>
		/// Convenience overload that wraps a single key and value in a one-entry dictionary before
		/// forwarding to the analytics tracker.
		/// </summary>
		public void Track(string aId, string aKey, string aValue)
		{
			analytics.Track(aId, new Dictionary<string, string>
			{
				{ aKey, aValue }
			});
		}

		public void Report(Exception aException, Dictionary<string, string> aData)
		{
			analytics.ReportException(aException, aData);
		}

		public string DataRoot
		{
			get
			{
				return iDataRoot;
			}
		}

		public string AppRoot
		{
			get
			{
				return iAppRoot;
			}
		}

		public ISupportHttpServer HttpServer
		{
			get
			{
				return null;
			}
		}

		public ILocalisedTextProvider LocalisedTextProvider
		{
			get
			{
				return null;
			}
		}

		public ISupportMediaNetwork MediaNetwork
		{
			get
			{
				return iSupportMediaNetwork;
			}
		}

		public IFolderWatcherManager FolderWatcherManager
		{
			get
			{
				return null;
			}
		}

		public IHostServices HostServices
		{
			get
			{
				return null;
			}
		}

		public IWatchableSetting<bool> EnableFolderWatching
		{
			get
			{
				throw new NotImplementedException();
			}
		}

		public void Write(string aValue)
		{
			iLog.Write(aValue);
		}

		/// <summary>
		/// Returns the logger produced by the application log, not this object, so writes made
		/// through the result bypass KazooSupport.
		/// </summary>
		public meldaTo.ILog With(string aKey, object aValue)
		{
			return iLog.With(aKey, aValue);
		}

		public meldaTo.ILogPrepender LogPrepender
		{
			get
			{
				return iLog.LogPrepender;
			}
		}

		public IFileSystem FileSystem
		{
			get
			{
				return iFileSystem;
			}
		}

		public string MachineName
		{
			get
			{
				return iMachineName;
			}
		}

		public IHttpFrameworkFactory HttpFrameworkFactory
		{
			get
			{
				return iHttpFrameworkFactory;
			}
		}

		public IHttpWatchdogFactory HttpWatchdogFactory
		{
			get
			{
				return iHttpWatchdogFactory;
			}
		}

		public ITcpServerFactory TcpServerFactory
		{
			get
			{
				return iTcpServerFactory;
			}
		}

		/// <summary>
		/// Assert, Schedule and Execute all run against the thread passed to the constructor, the
		/// same thread the media network uses for its subnet updates.
		/// </summary>
		public void Assert()
		{
			iThread.Assert();
		}

		public void Schedule(Action aAction)
		{
			iThread.Schedule(aAction);
		}

		public void Execute(Action aAction)
		{
			iThread.Execute(aAction);
		}

		/// <summary>
		/// Suspend and Resume affect only the media network library; the other services held here
		/// are untouched.
		/// </summary>
		public void Suspend()
		{
			iSupportMediaNetwork.Suspend();
		}

		public void Resume()
		{
			iSupportMediaNetwork.Resume();
		}
	}
}
