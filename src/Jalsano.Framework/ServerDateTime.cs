using System;

namespace Jalsano.Framework
{
    /// <summary>
    /// The date and time of the web server.
    /// </summary>
    public static class ServerDateTime
    {
        public static DateTime Date
        {
            get { return DateTime.Now.Date; }
        }
    }
}
