namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    interface IStringConverter
    {
        /// <summary>
        /// Must convert specified data to hex string representation, each byte represented by hex code encoded into two ASCII characters.
        /// Additionally character escaping must be supported (escaping characters are "%" and "0x"). and 
        /// escaping characters should not be escaped by other escape character.
        /// All unspecified character types must be escaped. e.g. escape things like "\r", "\n", tab, etc..
        /// </summary>
        string ConvertByteArrayToHexString(byte[] data);
    }
}
