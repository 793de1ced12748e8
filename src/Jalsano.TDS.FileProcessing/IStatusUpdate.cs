namespace Jalsano.TDS.FileProcessing
{
    /// <summary>
    /// Receives the progress of a file generation: percent done (100 when finished) and a message.
    /// </summary>
    public interface IStatusUpdate
    {
        void StatusUpdate(int percent, string message);
    }
}
