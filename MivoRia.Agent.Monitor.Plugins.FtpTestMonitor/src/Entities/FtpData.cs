using System.Text;

namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Entities
{
    /// <summary>
    /// FTP data
    /// </summary>
    internal class FtpData
    {
        /// <summary>
        /// Gets the ftp transaction data.
        /// </summary>
        /// <value>The ftp transaction data.</value>
        public StringBuilder FtpTransactionData { get; private set; } = new StringBuilder();

        /// <summary>
        /// Gets the ftp log data.
        /// </summary>
        /// <value>The ftp log data.</value>
        public StringBuilder FtpLogData { get; private set; } = new StringBuilder();

        /// <summary>
        /// Appends instead of replacing, so successive steps accumulate into one transcript and
        /// log. Passing the same builder twice duplicates its text.
        /// </summary>
        public void Log(StringBuilder ftpTransactionData, StringBuilder ftpLogData)
        {
            this.FtpTransactionData.Append(ftpTransactionData);
            this.FtpLogData.Append(ftpLogData);
        }
    }
}
