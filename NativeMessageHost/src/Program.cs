/*
 * Serves one native-messaging exchange per run: picks a platform-specific cache folder, connects a
 * MessageListener to standard input and output, reads one length-prefixed request and, if it
 * parsed, replies with the requested file's contents.
 */
using System.Runtime.InteropServices;
using NativeMessageHost.MessageEntity;
using static System.Console;

namespace NativeMessageHost
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            var downloadedFilesDir = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                ? Path.Combine(Path.GetPathRoot(Environment.CurrentDirectory), "ProgramData\\MivoRia\\Agent\\Services\\TxEng\\Cache\\TestFiles")
                : "/var/MivoRia/Agent/Services/TxEng/Cache/TestFiles";

            var messageListener = new MessageListener(
                downloadedFilesDir,
                OpenStandardInput(),
                OpenStandardOutput());

            var request = messageListener.Read();

            // A null request means the message body deserialized to nothing, so no reply is
            // written.
            if (request != null)
            {
                messageListener.HandleChromeRequestMessage(request);
            }
        }
    }
}
