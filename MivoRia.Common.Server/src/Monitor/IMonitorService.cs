using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace MivoRia.Common.Server.Monitor
{
    [ServiceContract]
    public interface IMonitorService
    {
        /// <summary>
        /// This is a general purpose "Monitor" query route that returns information about the running service and the
        /// running host.
        /// </summary>
        /// <param name="name">
        /// Name of the "Monitor". See <seealso cref="MonitorQuerySingleton"/> for the list of included Monitors
        /// </param>
        /// <param name="parameters">
        /// An optional list of URL query string parameters that customize the query data
        /// </param>
        [OperationContract]
        Stream QueryMonitor(string name, string parameters);

        /// <summary>
        /// Takes the raw WCF Message rather than typed parameters.
        /// </summary>
        [OperationContract(ReplyAction = "*")]
        void UnrecognizedMessageHandler(Message msg);
    }
}
