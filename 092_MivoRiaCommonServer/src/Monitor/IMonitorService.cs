/*
 * WCF contract that exposes a monitor query over HTTP GET, takes name and parameters from the
 * query string and returns the response as a raw stream.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;

namespace MivoRia.Common.Server.Monitor
{
    [ServiceContract]
    public interface IMonitorService
    {
        /// <summary>
        /// The bare body style returns the stream without a wrapper element.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "query?name={name}&parameters={parameters}", BodyStyle = WebMessageBodyStyle.Bare)]
        Stream QueryMonitor(string name, string parameters);

        [OperationContract(ReplyAction = "*")]
        void UnrecognizedMessageHandler(Message msg);
    }
}
