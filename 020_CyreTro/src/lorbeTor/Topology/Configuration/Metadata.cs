/*
 * Holds the limits and allowed values for the four kinds of configuration value. The defaults mean
 * no limit: a minimum of 0, a maximum of int.MaxValue, a default of 0, and empty value lists when
 * the JSON gives none.
 */
using System.Collections.Generic;

using CyreTro.Os.App;

namespace lorbeTor.Topology.Configuration
{
  internal class NumericValueMetadata : INumericValueMetadata
  {
    public int MinValue { get; set; } = 0;

    public int MaxValue { get; set; } = int.MaxValue;

    public int DefaultValue { get; set; } = 0;
  }

  internal class StringValueMetadata : IStringValueMetadata
  {
    public int MinLength { get; set; } = 0;

    public int MaxLength { get; set; } = int.MaxValue;
  }

  internal class EnumValueMetadata : IEnumValueMetadata
  {
    /// <summary>
    /// Starts as an empty array so Values is never null, even when the JSON has no vals.
    /// </summary>
    public IEnumerable<int> Values { get; set; } = new int[0];
  }

  internal class StringEnumValueMetadata : IStringEnumValueMetadata
  {
    public IEnumerable<string> Values { get; set; } = new string[0];
  }
}
