/*
 * Holds a pending flag and a request object, with exception and state handling coming from
 * BaseResponse. GetMonitorContent renders the response as an HTML monitor page. When IsOk is true
 * the page shows a key/value table. Otherwise it shows the stored exception.
 */
using System.Runtime.Serialization;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.FileSystem
{
    [DataContract(Namespace = "mivoria.com")]
    public class ExecCommandResponse : BaseResponse, IMonitorContent
    {
        private bool _isPending;
        private ExecCommandRequest _request;

        [DataMember]
        public bool IsPending
        {
            get => _isPending;
            set => _isPending = value;
        }

        /// <summary>
        /// Request has no DataMember attribute, so DataContract serialization leaves it out and
        /// only IsPending (plus any base members) is sent.
        /// </summary>
        public ExecCommandRequest Request
        {
            get => _request;
            set => _request = value;
        }

        public ExecCommandResponse()
        {
            
        }

        public ExecCommandResponse(bool isPending, ExecCommandRequest request)
        {
            _isPending = isPending;
            _request = request;
        }

        /// <summary>
        /// Failure constructor hands the exception and state to BaseResponse, so IsPending stays
        /// false and Request stays null.
        /// </summary>
        public ExecCommandResponse(System.Exception ex, FileSystemConnectionState state)
            : base(ex, state)
        {
        }

        public string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();
            html.Append(
                MonitorQuerySingleton.GetMonitorResultsTitle(format, "querydrives", false,
                    HtmlUtility.Anchor(WcfFileSystemService.GetQueryHelpUrl(), "filesystem"), false));
            // IsOk comes from BaseResponse and picks between the Is-Pending table and the
            // exception view.
            if (IsOk)
            {
                html.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(format));
                html.TableKeyValueRecord("Is-Pending", _isPending);
                html.TableEnd();
            }
            else
            {
                html.Append(MonitorQuerySingleton.GetMonitorException(format, ExceptionObject));
            }
            // Closes the body and html elements so the returned string is a complete document.
            html.BodyEndHtmlEnd();
            return html.ToString();
        }
    }
}
