/*
 * Exposes network settings over HTTP and a change-transaction lifecycle around INetworkModel: GET
 * network reads the current settings, POST network/changes starts a transaction from a JSON body,
 * and GET, DELETE and PUT on network/{changeId} read, abort and commit that transaction. Every
 * transaction route casts the model's result to Results before writing it as JSON.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using Nancy;
using MivoRia.Hawk.Agent.Service.Api;
using MivoRia.Hawk.Agent.Service.Api.Models;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace MivoRia.Hawk.Agent.Service.Api.NancyModules
{
    public class NetworkNancyModule : BaseNancyModule, INetworkNancyModule
    {
        private INetworkModel _networkModel { get; set; }

        public NetworkNancyModule(ILoggerWrapper loggerWrapper, INetworkModel networkModel) : base(null, null, loggerWrapper)
        {
            _networkModel = networkModel;

            Get("network", _ => {
                return Response.AsJson(_networkModel.GetNetworkSettings());
            });
            Post("network/changes", _ => {
                Dictionary<string, dynamic> requestData;
                using (StreamReader reader = new StreamReader(this.Request.Body))
                {
                    // The whole body is read and parsed at once, so it must be a JSON object for
                    // this dictionary type.
                    requestData = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(reader.ReadToEnd());
                }
                // The explicit cast throws InvalidCastException if the model returns something
                // other than Results, which then reaches the 500 handler.
                return Response.AsJson((Results) _networkModel.BeginNetworkSettingsChangeTransaction(requestData));
            });
            // The :guid constraint means segments that are not GUIDs never match this route or the
            // two below.
            Get("network/{changeId:guid}", parameters =>
            {
                return Response.AsJson((Results)_networkModel.GetNetworkChangeTransactionSettings(parameters.changeId));
            });
            Delete("network/{changeId:guid}", parameters =>
            {
                return Response.AsJson((Results) _networkModel.AbortNetworkSettingsChangeTransaction(parameters.changeId));
            });
            Put("network/{changeId:guid}", parameters =>
            {
                return Response.AsJson((Results) _networkModel.CommitNetworkSettingsChangeTransaction(parameters.changeId));
            });
        }
    }
}
