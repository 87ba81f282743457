using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;
using MivoRia.Common.Shared.Core.Utility;

namespace MivoRia.Hawk.Agent.Service.Api.Servers
{
    /// <summary>
    /// Creates tokens
    /// </summary>
    public class TokenService : ITokenService
    {
        /// <summary>
        /// The logger for this class
        /// </summary>
        private ILoggerWrapper _Logger { get; set; }

        public TokenService(ILoggerWrapper loggerWrapper)
        {
            _Logger = loggerWrapper;
        }
        /// <summary>
        /// create a bearer token
        /// </summary>
        /// <param name="clientId">base64 encoded and delimited string with timestamp, host, and thumbprint</param>
        /// <param name="expiresIn">returns the number of seconds the token is valid</param>
        public string CreateToken(IErrorAccumulator errorAccumulator, string clientId, out Int32 expiresIn)
        {
            string bearerToken = null;
            expiresIn = 0;
            string key = TokenUtility<AgentInfo, AesManaged>.DefaultSharedSecret;
            var tuple = TokenUtility<AgentInfo, AesManaged>.DecodeAndVerify(clientId, key, 256);
            // If decoding or verification fails, the method returns null with expiresIn 0 and adds
            // no error.
            if (tuple.Item1)
            {
                var guid = Guid.Empty;
                AgentInfo agentInfo = null;
                var expiryTime = DateTime.MaxValue;
                agentInfo = tuple.Item3;
                // Both names are upper-cased, so the match ignores case. A token decoded for
                // another machine gives no bearer token and adds an error instead.
                if (Environment.MachineName.ToUpper() == agentInfo.MachineName.ToUpper())
                {
                    expiresIn = agentInfo.Lifetime;
                    // The expiry is in UTC to match the UtcNow comparison in ValidateToken. A
                    // Lifetime of 3600 expires one hour from now.
                    expiryTime = DateTime.UtcNow.AddSeconds(agentInfo.Lifetime);
                    guid = Guid.NewGuid();
                    // Sixteen GUID bytes encode to 24 Base64 characters ending in "==". That
                    // string is the table key.
                    bearerToken = Convert.ToBase64String(guid.ToByteArray());
                    // The table is static, so every TokenService instance shares it, and every
                    // access locks on it.
                    lock (_TokenTable)
                    {
                        _TokenTable.Add(bearerToken,
                            new Token()
                            {
                                AgentInfo = agentInfo,
                                BearerToken = guid,
                                ExpiryTime = expiryTime
                            });
                    }
                }
                else
                {
                    var currentErrorEntry = new ErrorEntry()
                    {
                        code = 1,
                        message = string.Format("error: the token is not for this machine. Environment.MachineName={0} agentInfo.MachineName={1}", Environment.MachineName.ToUpper(), agentInfo.MachineName.ToUpper())
                    };
                    _Logger.Error(currentErrorEntry);
                    errorAccumulator.Errors.Add(currentErrorEntry);
                }
            }
            return bearerToken;
        }
        /// <summary>
        /// remove the given bearerToken from the cache, if it exists
        /// </summary>
        public void DeleteToken(string bearerToken)
        {
            lock (_TokenTable)
            {
                // A token not in the table is ignored, but a null key throws.
                if (_TokenTable.ContainsKey(bearerToken) == true)
                {
                    _TokenTable.Remove(bearerToken);
                }
            }
        }
        /// <summary>
        /// validate the given bearer token
        /// </summary>
        public bool ValidateToken(string bearerToken)
        {
            lock (_TokenTable)
            {
                IToken token = null;
                if (_TokenTable.TryGetValue(bearerToken, out token) == true)
                {
                    // Expired entries stay in the table and fail here. Only DeleteToken removes
                    // them.
                    if (DateTime.UtcNow < token.ExpiryTime)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// this will be a cache of tokens that we have given out to clients
        /// </summary>
        private static Dictionary<string, IToken> _TokenTable { get; } = new Dictionary<string, IToken>();
    }
}
