namespace MivoRia.Common.Core.Log
{
    public static class LoggerUtility
    {
        /// <summary>Written in logs and results in place of a password or user name.</summary>
        public const string HiddenPasswordValue = "******";
    }
}
