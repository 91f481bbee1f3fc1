/*
 * Exposes the last crash time through IPersistence by reading and writing LastCrash on the shared
 * AppSettings directly.
 */
using System;
using quariNia.Interfaces;

namespace Kazoo.Core
{
	public class CrashReportSettings: IPersistence
	{
		readonly AppSettings iSettings;

		public CrashReportSettings(AppSettings aSettings)
		{
			iSettings = aSettings;
		}

		public DateTime LastCrashDateTime
		{ 
			get { return iSettings.LastCrash; }
			set { iSettings.LastCrash = value; }
		}
	}
}
