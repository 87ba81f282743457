/*
 * Builds the SSH.NET password connection settings for one target from its address, port, user
 * name, password, encoding and connect timeout, and returns that same instance from every
 * GetConnection call.
 */
using System;
using System.Net;

using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Entities;
using MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Interfaces;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace MivoRia.Agent.Monitor.Plugins.SshTestMonitor.Internal.Wrapper
{
    internal class SshPasswordConnectionType : ISshConnectionType
    {
        private PasswordConnectionInfo _passwordConnectionInfo;
        
        public SshPasswordConnectionType(IPAddress sshHost, InternetPort sshPort, SshMonitorTestSessionPolicy sshPolicy)
        {
            var host                = sshHost.ToString();
            var port                = (Int32) sshPort;
            var username             = sshPolicy.UserName.ToString();
            var password            = sshPolicy.Password.ToString();
            
            // ConnectTimeout is read as milliseconds, so 5000 gives a five-second connection
            // timeout.
            _passwordConnectionInfo = new PasswordConnectionInfo(host, port, username, password) 
                                      {
                                        Encoding    = sshPolicy.EncodingType,
                                        Timeout     = TimeSpan.FromMilliseconds((Int32) sshPolicy.ConnectTimeout)
                                      };
            
            // A server-reported expired password throws SshException with "PasswordExpired" from
            // inside the event handler, so the attempt fails with that message.
            _passwordConnectionInfo.PasswordExpired += (sender_, e_) =>
                                                       {
                                                           throw new SshException("PasswordExpired");
                                                       };
        }
        
        public ConnectionInfo GetConnection()
        {
            return _passwordConnectionInfo;
        }
    }
}
