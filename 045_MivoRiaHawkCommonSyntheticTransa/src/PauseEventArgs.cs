/*
 * Carries one pause or wait for a transaction step item to an event handler: the step item, a
 * sleep time, how many step items remain and, through the richer constructor, a URL to wait for, a
 * first-item flag and a transaction verb. Every sleep value goes through the SleepMSec setter,
 * which picks one of three limit sets from the current transaction verb. The verb therefore has to
 * be set before the sleep value.
 */
using System;
using MivoRia.Common.Core.Configuration;

namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
    public class PauseEventArgs : EventArgs
    {
        /// <summary>
        /// The SleepMSec setter stores Validate's result from one of these three sets; this first
        /// set covers every verb other than WaitForNoRequest and WaitForUrl.
        /// </summary>
        public static readonly ConfigParameterIntegerLimits ParameterSleepMSecLimits = new ConfigParameterIntegerLimits(50, 50, 30 * 1000);
        public static readonly ConfigParameterIntegerLimits ParameterWaitForNoRequestMSecLimits = new ConfigParameterIntegerLimits(3 * 1000, 1000, 5000);
        public static readonly ConfigParameterIntegerLimits ParameterWaitForUrlMSecLimits = new ConfigParameterIntegerLimits(20 * 1000, 50, 30 * 1000);
        private SeleniumVerb _seleniumVerb;
        private SyntheticTransactionVerb _syntheticTransactionVerb;
        private bool _isFirstStepItem;
        private int _sleepMSec;
        private int _transactionStepItemsRemaining;
        private string _waitForUrl;
        private SyntheticTransactionStepItem _stepItem;

        public bool IsFirstStepItem
        {
            get => _isFirstStepItem;
            set => _isFirstStepItem = value;
        }

        public SeleniumVerb SeleniumVerbValue
        {
            get => _seleniumVerb;
            set => _seleniumVerb = value;
        }

        /// <summary>
        /// Changing the verb here does not re-validate an already stored SleepMSec; only the next
        /// assignment to SleepMSec uses the new verb's limits.
        /// </summary>
        public SyntheticTransactionVerb SyntheticTransactionVerbValue
        {
            get => _syntheticTransactionVerb;
            set => _syntheticTransactionVerb = value;
        }

        public SyntheticTransactionStepItem StepItem => _stepItem;

        public int SleepMSec
        {
            get => _sleepMSec;
            set
            {
                // The three branches together cover every verb value, so each assignment stores
                // the result of exactly one Validate call: the URL limits for WaitForUrl, the
                // no-request limits for WaitForNoRequest, and the general sleep limits otherwise.
                if (_syntheticTransactionVerb != SyntheticTransactionVerb.WaitForNoRequest &&
                    _syntheticTransactionVerb != SyntheticTransactionVerb.WaitForUrl)
                    _sleepMSec = ParameterSleepMSecLimits.Validate(value);
                else if (_syntheticTransactionVerb == SyntheticTransactionVerb.WaitForNoRequest)
                    _sleepMSec = ParameterWaitForNoRequestMSecLimits.Validate(value);
                else if (_syntheticTransactionVerb == SyntheticTransactionVerb.WaitForUrl)
                    _sleepMSec = ParameterWaitForUrlMSecLimits.Validate(value);
            }
        }

        public int TransactionStepItemsRemaining
        {
            get => _transactionStepItemsRemaining;
            set => _transactionStepItemsRemaining = value;
        }

        public string WaitForUrl
        {
            get => _waitForUrl;
            set => _waitForUrl = value;
        }

        public PauseEventArgs(SyntheticTransactionStepItem stepItem, int sleepMSec, int transactionStepItemsRemaining)
            : this(stepItem, sleepMSec, transactionStepItemsRemaining, SeleniumVerb.Unknown)
        {
        }

        /// <summary>
        /// The verb field is not assigned here and keeps its default value, which is what the
        /// SleepMSec assignment below tests to pick its limits.
        /// </summary>
        public PauseEventArgs(SyntheticTransactionStepItem stepItem, int sleepMSec, int transactionStepItemsRemaining,
            SeleniumVerb seleniumVerb)
        {
            _stepItem = stepItem;
            _seleniumVerb = seleniumVerb;
            SleepMSec = sleepMSec;
            _transactionStepItemsRemaining = transactionStepItemsRemaining;
        }

        public PauseEventArgs(SyntheticTransactionStepItem stepItem, int sleepMSec, int transactionStepItemsRemaining,
            string waitForUrl, bool isFirstStepItem, SyntheticTransactionVerb verb)
        {
            _stepItem = stepItem;
            // The verb is stored before SleepMSec is assigned because the setter reads it;
            // swapping these lines would validate against the verb's default value instead.
            _syntheticTransactionVerb = verb;
            SleepMSec = sleepMSec;
            _transactionStepItemsRemaining = transactionStepItemsRemaining;
            _waitForUrl = waitForUrl;
            _isFirstStepItem = isFirstStepItem;
        }
    }
}
