namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>Small numeric constants the feeder jobs size their collections and time offsets with.</summary>
    public static class GlobalConstants
    {
        public const int One = 1;
        public const int Two = 2;
        public const double OneAsDouble = 1.0;
    }

    /// <summary>Limits of the agent-binding (public key) settings of a test.</summary>
    public static class ABConstants
    {
        /// <summary>Longest public-key thumbprint kept, in bytes (room for a SHA-512 digest).</summary>
        public const int MaxPublicKeyThumbprintLength = 64;
    }
}
