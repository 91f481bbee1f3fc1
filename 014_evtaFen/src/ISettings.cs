/*
 * Generic key-value settings contract with explicit flushing and a JSON snapshot.
 */
using System;

namespace evtaFen
{
	public interface ISettings
	{
		T GetValueOrDefault<T>(String aKey, T aDefault);
		void AddOrUpdateValue<T>(String aKey, T aValue);
		void Flush();

		String ToJson { get; }
	}
}
