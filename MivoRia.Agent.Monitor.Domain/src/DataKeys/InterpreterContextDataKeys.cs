namespace MivoRia.Agent.Monitor.Domain.DataKeys
{
    /// <summary>
    /// Keys for the transaction interpreter context. They use colon-separated names rather than the
    /// dotted form of the other key classes.
    /// </summary>
    public static class InterpreterContextDataKeys
    {
        // DWell time for DOM Complete Wait
        public const string DocCompleteWaitMSec = "TxEng:DocCompleteWaitMSec";

        public const string TestExecutionId = "TxEng:TestExecutionId";

        // Max number of steps execuitng this transaction
        public const string MaxNumberOfSteps = "TxEng:MaxNumSteps"; 

        // Max time of test
        public const string MaxTestTimeMSec = "TxEng:MaxTestTimeMSec";
        public const string MonitorSchemeId = "TxEng:MonitorSchemeId";

        public const string MaxPreProcessingTimeMSec = "TxEng:MaxPreProcessingTimeMSec";

        /// <summary>
        /// Maximum amount of time this step is allowed to execute.
        /// </summary>
        public const string StepTimeoutMSec = "TxEng:StepTimeoutMSec";

        /// <summary>
        /// Ends in a colon so a name can be appended. For example, prefix + "Main" gives
        /// "Symbol:Library:Password:Main".
        /// </summary>
        public const string SymbolLibraryPasswordPrefix = "Symbol:Library:Password:";

        public const string JavaScriptVersion = "TxEng:JavaScriptVersion";

        public const string SymbolLibraryTokenPrefix = "Symbol:Library:Token:";

        public const string SymbolLibraryUsernamePrefix = "Symbol:Library:Username:";

        /// <summary>
        /// The key carries a "Tx" prefix and an "MSec" suffix that the member name lacks.
        /// </summary>
        public const string RunningCalculationStepTimeValue = "TxEng:TxRunningCalculationStepTimeValueMSec";

        /// <summary>
        /// "Symbol:Username" does not start with "Symbol:Library:Username:", so it never matches
        /// the library username prefix.
        /// </summary>
        public const string Username = "Symbol:Username";

        public const string Password = "Symbol:Password";

    }
}
