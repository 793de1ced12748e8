using System;

namespace Jalsano.Framework
{
    /// <summary>
    /// A record of a data file that has fewer fields than its record type needs; FirstColumnValue
    /// names the row (its line number in the file).
    /// </summary>
    public class DynamicOutOfRangeException : Exception
    {
        public DynamicOutOfRangeException(string firstColumnValue, string message)
            : base(message)
        {
            FirstColumnValue = firstColumnValue;
        }

        public string FirstColumnValue { get; private set; }
    }
}
