/*
 * Provides assertion and exception helpers: the Assert overloads throw InvalidOperationException
 * in every build, and Run gathers the failures of several actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;

namespace CyreTro.Os.App
{
    public static class Do
    {
        public static void Assert()
        {
            throw new System.InvalidOperationException();
        }

        public static void Assert(string aMessage)
        {
            throw new System.InvalidOperationException(aMessage);
        }

        public static void Assert(bool aValue)
        {
            if (!aValue)
            {
                Assert();
            }
        }

        /// <summary>
        /// Throws InvalidOperationException carrying aMessage when aValue is false.
        /// </summary>
        public static void Assert(bool aValue, string aMessage)
        {
            if (!aValue)
            {
                Assert(aMessage);
            }
        }

        [Conditional("DEBUG")]
        public static void DebugAssert(bool aValue, string aMessage)
        {
        }

		[Conditional("DEBUG")]
		public static void DebugAssert(string aMessage)
		{
		}

        /// <summary>
        /// Any exception from the action is replaced by a bare InvalidOperationException, so the
        /// original type and message are lost.
        /// </summary>
        public static void AssertThrowsNothing(Action aAction)
        {
            try
            {
				aAction();
            }
            catch (Exception){
                Assert();
            }
        }

        /// <summary>
        /// Runs every action even after one throws, then raises a single AggregateException holding
        /// all failures in order; with no failures, nothing is thrown.
        /// </summary>
        public static void Run(params Action[] aActions)
        {
            List<Exception> exceptionList = new List<Exception>();
            foreach (Action action in aActions)
            {
                try
                {
                    action.Invoke();
                }
                catch (Exception ex)
                {
                    exceptionList.Add(ex);
                }
            }

            if (exceptionList.Any())
            {
                throw new AggregateException(exceptionList);
            }
        }
    }
}
