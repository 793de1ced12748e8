namespace Jalsano.TDS.BusinessLayer.Helpers
{
    /// <summary>
    /// The version of the program, sent with each e-return generation.
    /// </summary>
    public static class VersionInfo
    {
        public const string Version = "1.0";
    }
}
