using System;
using MivoRia.Common.Core.Configuration;

namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
    /// <summary>
    /// Event parameters for the sleep/pause event.
    /// </summary>
    public class PauseEventArgs : EventArgs
    {
        /// <summary>
        /// The actual time in milliseconds to use for a sleep/pause
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterSleepMSecLimits = new ConfigParameterIntegerLimits(50, 50, 30000);

        /// <summary>
        /// The actual time in milliseconds to use for a waitForNoRequest
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterWaitForNoRequestMSecLimits = new ConfigParameterIntegerLimits(3000, 1000, 5000);

        /// <summary>
        /// The actual time in milliseconds to use for a waitForUrl
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterWaitForUrlMSecLimits = new ConfigParameterIntegerLimits(20000, 50, 30000);

        private SeleniumVerb _seleniumVerb;
        private SyntheticTransactionVerb _syntheticTransactionVerb;
        private bool _isFirstStepItem;
        private int _sleepMSec;
        private int _transactionStepItemsRemaining;
        private string _waitForUrl;
        private SyntheticTransactionStepItem _stepItem;

        /// <summary>
        /// Get/Set if this Pause event has been called for the first step item. 
        /// This is needed for the waitForUrl
        /// </summary>
        public bool IsFirstStepItem
        {
            // This lets a handler tell a waitForUrl on the first step item apart from one later in
            // the transaction.
            get { return _isFirstStepItem; }
            set { _isFirstStepItem = value; }
        }

        /// <summary>
        /// Get/Set the verb the synthetic transaction is slowing to.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This can be SeleniumVerb.Unknown (if SyntheticTransactionVerbValue is a pause or wait*)
        /// </para>
        /// </remarks>
        public SeleniumVerb SeleniumVerbValue
        {
            get { return _seleniumVerb; }
            set { _seleniumVerb = value; }
        }

        /// <summary>
        /// Get/Set the static non-selenium verb for the transaction step item being pause, wait*, or verify.
        /// <para></para>
        /// SeleniumVerbValue will not be set when this is set.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This can be SyntheticTransactionVerb.Pause, WaitFor*, or Verify
        /// </para>
        /// </remarks>
        public SyntheticTransactionVerb SyntheticTransactionVerbValue
        {
            get { return _syntheticTransactionVerb; }
            set { _syntheticTransactionVerb = value; }
        }

        /// <summary>
        /// This is the SyntheticTransactionStepItem having a pause event (the whole item).
        /// </summary>
        /// <remarks>
        /// <para>
        /// Use SyntheticTransactionStepItem.Step.Transaction to get the owning transaction of the step item.
        /// </para>
        /// <para>
        /// You will very likely only need this item if you plan on dynamically updating the transaction.
        /// </para>
        /// </remarks>
        public SyntheticTransactionStepItem StepItem
        {
            // This is read-only and is set only by the constructors. It can be null if a caller
            // passes null.
            get { return _stepItem; }
        }

        /// <summary>
        /// How long the timeout should be set for.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The min value will be 50 if the function is a pause, and the min value for waitForNoRequest is 1 second.
        /// </para>
        /// <para>
        /// The max value is dependent on the function that this pause is apart of:
        /// <list type="bullet">
        /// <item>pause - 30 seconds</item>
        /// <item>waitForNoRequest - 5 seconds</item>
        /// <item>waitForUrl - 30 seconds</item>
        /// </list>
        /// </para>
        /// <para>
        /// The default value:
        /// <list type="bullet">
        /// <item>pause - 50 milliseconds</item>
        /// <item>waitForNoRequest - 3 seconds</item>
        /// <item>waitForUrl - 20 seconds</item>
        /// </list>
        /// </para>
        /// </remarks>
        public int SleepMSec
        {
            get { return _sleepMSec; }
            set 
            {
                // Any verb other than the two wait verbs, including Pause, Verify and the default
                // value, is clamped with the sleep limits of 50 to 30000 milliseconds.
                if (_syntheticTransactionVerb != SyntheticTransactionVerb.WaitForNoRequest && _syntheticTransactionVerb != SyntheticTransactionVerb.WaitForUrl)
                {
                    _sleepMSec = ParameterSleepMSecLimits.Validate(value);
                }
                else
                {
                    if (_syntheticTransactionVerb == SyntheticTransactionVerb.WaitForNoRequest)
                    {
                        // WaitForNoRequest is clamped to between 1000 and 5000 milliseconds, so a
                        // value of 200 is stored as no less than 1000.
                        _sleepMSec = ParameterWaitForNoRequestMSecLimits.Validate(value);
                    }
                    else if (_syntheticTransactionVerb == SyntheticTransactionVerb.WaitForUrl)
                    {
                        // WaitForUrl is clamped to between 50 and 30000 milliseconds, the same
                        // range as a pause but with a larger default.
                        _sleepMSec = ParameterWaitForUrlMSecLimits.Validate(value);
                    }
                }
            }
        }

        /// <summary>
        /// How many steps remain in the transaction.
        /// </summary>
        public int TransactionStepItemsRemaining
        {
            // This is passed in by the caller and is never derived from the step item.
            get { return _transactionStepItemsRemaining; }
            set { _transactionStepItemsRemaining = value; }
        }

        /// <summary>
        /// Gets the 'Wait For Url' to use for the waitForUrl command
        /// </summary>
        public string WaitForUrl
        {
            get { return _waitForUrl; }
            set { _waitForUrl = value; }
        }

        /// <summary>
        /// Initializes a new instance of the PauseEventArgs class.
        /// </summary>
        /// <param name="stepItem"></param>
        /// <param name="sleepMSec"></param>
        /// <param name="transactionStepItemsRemaining"></param>
        public PauseEventArgs(SyntheticTransactionStepItem stepItem, int sleepMSec, int transactionStepItemsRemaining)
            : this(stepItem, sleepMSec, transactionStepItemsRemaining, SeleniumVerb.Unknown)
        {
        }

        /// <summary>
        /// Initializes a new instance of the PauseEventArgs class.
        /// </summary>
        /// <param name="stepItem"></param>
        /// <param name="sleepMSec"></param>
        /// <param name="transactionStepItemsRemaining"></param>
        /// <param name="seleniumVerb"></param>
        public PauseEventArgs(SyntheticTransactionStepItem stepItem, int sleepMSec, int transactionStepItemsRemaining, SeleniumVerb seleniumVerb)
        {
            _stepItem = stepItem;
            _seleniumVerb = seleniumVerb;
            // The setter is used here rather than the field so the value is clamped. This
            // constructor never sets the transaction verb, so the pause limits always apply.
            SleepMSec = sleepMSec;
            _transactionStepItemsRemaining = transactionStepItemsRemaining;
        }

        /// <summary>
        /// Initializes a new instance of the PauseEventArgs class.
        /// </summary>
        /// <param name="stepItem"></param>
        /// <param name="sleepMSec"></param>
        /// <param name="transactionStepItemsRemaining"></param>
        /// <param name="waitForUrl"></param>
        /// <param name="isFirstStepItem"></param>
        /// <param name="verb"></param>
        public PauseEventArgs(SyntheticTransactionStepItem stepItem, int sleepMSec, int transactionStepItemsRemaining, string waitForUrl, bool isFirstStepItem, SyntheticTransactionVerb verb)
        {
            _stepItem = stepItem;
            // The verb must be assigned before SleepMSec, because the setter reads it to choose
            // which limits to clamp against.
            _syntheticTransactionVerb = verb;
            SleepMSec = sleepMSec;
            _transactionStepItemsRemaining = transactionStepItemsRemaining;
            // This constructor leaves the Selenium verb at its default, because a pause, wait or
            // verify item carries no Selenium verb.
            _waitForUrl = waitForUrl;
            _isFirstStepItem = isFirstStepItem;
        }
    }
}
