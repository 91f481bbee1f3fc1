using System;
using System.IO;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Runs a mocking script: one command a line, its words split on white space, each run on the
    /// target and followed by a wait for the network to settle. Blank lines, lines starting with
    /// # and the heartbeat "empty" do nothing.
    /// </summary>
    public class MockableScriptRunner
    {
        /// <summary>
        /// Stops at the first line that fails, throwing an exception whose message starts with
        /// that line's text.
        /// </summary>
        public void Run(Action aWait, TextReader aScript, IMockable aTarget)
        {
            string line;
            while ((line = aScript.ReadLine()) != null)
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#") || (words.Length == 1 && words[0] == "empty"))
                {
                    continue;
                }
                try
                {
                    aTarget.Execute(words);
                    aWait();
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("{0}: {1}", line.Trim(), e.Message), e);
                }
            }
        }
    }
}
