namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor
{
    /// <summary>
    /// States of the request state machine, run from Begin to Finish.
    /// </summary>
    public enum ProcessState
    {
        // Functional states
        Begin, // start here, create the request, send it off
        ConnectionReady, // connection has been established with the server
        NameResolved, // sometimes name resolution occurs before the connection process
        SniOverrideDone, // check and set SNI overriding from headers
        RequestReady, // request has been sent, want to get the response
        ResponseReceived, // response has been received, try to parse it
        Redirection, // in a redirect, value is the location header
        Authentication, // in an authentication, value is the name of the auth method
        Finish, // finish the request and report back to our caller

        /// <summary>
        /// Ends the run early without passing through the normal Finish state.
        /// </summary>
        Abort
    }
}
