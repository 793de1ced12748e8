using System;

namespace Jalsano.Framework
{
    /// <summary>
    /// A data file that is not of the kind the reader expects.
    /// </summary>
    public class InvalidException : Exception
    {
        public InvalidException(string message)
            : base(message)
        {
        }
    }
}
