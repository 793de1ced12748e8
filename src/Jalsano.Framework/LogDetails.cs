using System;

namespace Jalsano.Framework
{
    /// <summary>
    /// One entry of the data-entry log: why and when the data of a form and quarter changed.
    /// </summary>
    public class LogDetails
    {
        public string Reason { get; set; }
        public int TokenNo { get; set; }
        public int TanTypeId { get; set; }
        public int QuarterId { get; set; }
        public int LogStatusId { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
