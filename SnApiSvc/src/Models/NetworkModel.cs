/*
 * Serves the network endpoints. Each method logs its route, hands the work to the network mediator
 * and wraps the outcome in a Results whose errors come from the error accumulator. When the
 * mediator returns false (abort, commit) or null (transaction settings), a code 400 entry is added
 * to the accumulator before the Results is built, so that entry comes back in the same response.
 * GetErrors empties the accumulator, so each response holds the errors gathered since the previous
 * drain, or a single code 0 "success" entry when there are none.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public class NetworkModel : INetworkModel
    {
        private INetworkMediator _NetworkMediator
        {
            get;
            set;
        }

        private IErrorAccumulator _ErrorAccumulator
        {
            get;
            set;
        }

        private ILoggerWrapper _Logger
        {
            get;
            set;
        }
        public NetworkModel(INetworkMediator networkMediator, IErrorAccumulator errorAccumulator,
            ILoggerWrapper loggerWrapper)
        {
            _NetworkMediator = networkMediator;
            _ErrorAccumulator = errorAccumulator;
            _Logger = loggerWrapper;
        }

        public IResults GetNetworkSettings()
        {
            // The route text is built in a lambda; LoggerWrapper only runs it when the Info level
            // is enabled.
            _Logger.Info(() => { return "GET /network"; });

            string results = this._NetworkMediator.GetNetworkSettings();

            // The mediator's string goes under the "dictionary" key as it is, without parsing.
            return new Results()
            {
                results = new Dictionary<string, object>
                {
                    { "dictionary", results },
                },

                errors = _ErrorAccumulator.GetErrors()
            };
        }

        public IResults BeginNetworkSettingsChangeTransaction(IDictionary<string, object> requestBody)
        {
            _Logger.Info(() => { return "POST /network/changes"; });

            string networkChangeId = _NetworkMediator.BeginNetworkSettingsChangeTransaction( requestBody );

            // A null change id from the mediator becomes an empty string, so the "changeId" key is
            // present in every response.
            return new Results()
            {
                results = new Dictionary<string, object>
                {
                    { "changeId", networkChangeId?.ToString() ?? string.Empty },
                },
                errors = _ErrorAccumulator.GetErrors()
            };
        }

        public IResults AbortNetworkSettingsChangeTransaction(string changeId)
        {
            _Logger.Info(() => { return "DELETE /network/" + changeId; });
            // Only a false return counts as failure; the entry is logged and queued, then drained
            // by GetErrors in the Results below.
            if( _NetworkMediator.AbortNetworkSettingsChangeTransaction( changeId ) == false )
            {
                ErrorEntry errorEntry = new ErrorEntry() { code = 400, message = "error: Unable to abort changeId " + changeId + "." };
                _Logger.Error( errorEntry );
                _ErrorAccumulator.Errors.Add( errorEntry );
            }

            // The payload is an empty string, so callers learn the outcome only from the errors
            // list.
            return new Results()
            {
                results = new Dictionary<string, object>
                {
                    { "dictionary", string.Empty },
                },
                errors = _ErrorAccumulator.GetErrors()
            };
        }

        public IResults GetNetworkChangeTransactionSettings(string changeId)
        {
            _Logger.Info(() => { return "GET /network/" + changeId; });

            string netConfig = _NetworkMediator.GetNetworkChangeTransactionSettings( changeId );
            // On null the error entry is queued, and the null itself is still returned under the
            // "dictionary" key.
            if (netConfig == null )
            {
                ErrorEntry errorEntry = new ErrorEntry() { code = 400, message = "error: Unable to abort changeId " + changeId + "." };
                _Logger.Error( errorEntry );
                _ErrorAccumulator.Errors.Add( errorEntry );
            }
            return new Results()
            {
                results = new Dictionary<string, object>
                {
                    { "dictionary", netConfig },
                },
                errors = _ErrorAccumulator.GetErrors()
            };
        }

        public IResults CommitNetworkSettingsChangeTransaction(string changeId)
        {
            _Logger.Info(() => { return "PUT /network/" + changeId; });

            // Same pattern as abort: a false return queues a code 400 entry that the Results below
            // picks up.
            if( _NetworkMediator.CommitNetworkSettingsChangeTransaction(changeId ) == false )
            {
                ErrorEntry errorEntry = new ErrorEntry() { code = 400, message = "error: Unable to commit changeId " + changeId + "." };
                _Logger.Error( errorEntry );
                _ErrorAccumulator.Errors.Add( errorEntry );
            }
            return new Results()
            {
                results = new Dictionary<string, object>
                {
                    { "dictionary", string.Empty },
                },
                errors = _ErrorAccumulator.GetErrors()
            };
        }
    }
}
