namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Values are sparse, not sequential, so new codes need explicit numbers that avoid the
    /// existing ones.
    /// </summary>
    public enum AvailableWptAgentTestRunErrorCode
    {
        Success                         = 000, // Default error code
        AgentError                      = 500, // 500 - Agent had an error while running the test (usually before or after the tests actually ran)
        InternalError                   = 550, // 550 - Test ran but there was a problem in the agent (and the browser might not have started at all)
        ErrorNavigation                 = 12999, // consider agent verbose log for further details, katalon rootcause + nodeid, zone, weburl
        ErrorScript                     = 88888, // consider agent verbose log for further details, katalon rootcause + nodeid, zone, weburl
        ErrorTimeoutWaitingForDomElement= 99996, // consider agent verbose log for further details, katalon rootcause + nodeid, zone, weburl
        /// <summary>
        /// ErrorTimeout1 and ErrorTimeout2 are distinct codes, 99997 and 99998; a check for
        /// timeouts must test both.
        /// </summary>
        ErrorTimeout1                   = 99997, // consider agent verbose log for further details, katalon rootcause + nodeid, zone, weburl
        ErrorTimeout2                   = 99998, // consider agent verbose log for further details, katalon rootcause + nodeid, zone, weburl
        /// <summary>
        /// The highest code still counts as a success, so code comparisons cannot treat every value
        /// above zero as a failure.
        /// </summary>
        SuccessWithContentErrors        = 99999, // consider agent verbose log for further details, waterfall error (errorCount=1)

    }
}
