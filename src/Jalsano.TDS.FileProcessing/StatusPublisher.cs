/*
 * Keeps a list of IStatusUpdate subscribers; a derived generator calls ReportStatus, and each
 * subscriber gets the percent and message in subscription order.
 */
using System.Collections.Generic;

namespace Jalsano.TDS.FileProcessing
{
    /// <summary>
    /// A file generation that reports its progress to its subscribers.
    /// </summary>
    public abstract class StatusPublisher
    {
        private readonly List<IStatusUpdate> subscribers = new List<IStatusUpdate>();

        public void SubscribeStatusUpdate(IStatusUpdate subscriber)
        {
            // Duplicates are not checked, so a subscriber added twice hears each report twice.
            subscribers.Add(subscriber);
        }

        protected void ReportStatus(int percent, string message)
        {
            foreach (IStatusUpdate subscriber in subscribers)
            {
                subscriber.StatusUpdate(percent, message);
            }
        }
    }
}
