using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The things a mocking script can drive, by name. Its first word names the target (any
    /// case) and the rest of the words go to that target's Execute.
    /// </summary>
    public class Mockable : IMockable
    {
        private readonly Dictionary<string, IMockable> iMockables = new Dictionary<string, IMockable>(StringComparer.OrdinalIgnoreCase);

        public void Add(string aName, IMockable aMockable)
        {
            iMockables.Add(aName, aMockable);
        }

        /// <summary>
        /// An unknown name throws KeyNotFoundException naming it.
        /// </summary>
        public void Execute(IEnumerable<string> aValue)
        {
            string name = aValue.First();
            IMockable mockable;
            if (!iMockables.TryGetValue(name, out mockable))
            {
                throw new KeyNotFoundException("No mockable named " + name);
            }
            mockable.Execute(aValue.Skip(1));
        }
    }
}
