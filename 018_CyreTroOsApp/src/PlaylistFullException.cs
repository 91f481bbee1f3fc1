/*
 * Exception type carrying no message, inner exception or data of its own.
 */
using System;

namespace CyreTro.Os.App
{
	public class PlaylistFullException : Exception
	{
		public PlaylistFullException(){}
	}
}
