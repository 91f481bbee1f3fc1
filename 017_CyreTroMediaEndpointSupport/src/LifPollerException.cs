/*
 * Parameterless exception type that adds no message or data to Exception.
 */
using CyreTro.Os.App;
using System;
using System.Reactive.Subjects;

namespace CyreTro.MediaEndpoint.Support
{
    public class LifPollerException : Exception
    {
        public LifPollerException() : base()
        {
        }
    }
}
