/*
 * Exception for a failed synthetic transaction that carries a WinHttpErrorCode, the text of the
 * failing command and a flag for whether the error belongs to the previous step; the fields are
 * set only in constructors and exposed read-only.
 */
using MivoRia.Common.Interfaces.Core;
using System;

namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
    [Serializable]
    public class SyntheticTransactionException : Exception
    {
        private WinHttpErrorCode _errorCode;
        private string _transactionCommandFailure;
        private bool _isErrorInPrevStep;

        public WinHttpErrorCode ErrorCode
        {
            get { return _errorCode; }
        }

        public string TransactionCommandFailure
        {
            get { return _transactionCommandFailure; }
        }

        public bool IsErrorInPreviousStep
        {
            get { return _isErrorInPrevStep; }
        }

        /// <summary>
        /// The three fields keep their defaults: the error code's default value, null command text
        /// and false.
        /// </summary>
        public SyntheticTransactionException()
        {
        }

        public SyntheticTransactionException(WinHttpErrorCode errorCode, string message)
            : base(message)
        {
            // With this overload and the next, TransactionCommandFailure stays null and
            // IsErrorInPreviousStep false.
            _errorCode = errorCode;
        }

        public SyntheticTransactionException(WinHttpErrorCode errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            _errorCode = errorCode;
        }

        public SyntheticTransactionException(WinHttpErrorCode errorCode, string message, string transactionCommandFailure, bool isErrorInPrevStep = false)
            : base(message)
        {
            _errorCode = errorCode;
            _transactionCommandFailure = transactionCommandFailure;
            _isErrorInPrevStep = isErrorInPrevStep;
        }

        public SyntheticTransactionException(WinHttpErrorCode errorCode, string message, SyntheticTransactionStepItem transactionStepItem, bool isErrorInPrevStep = false)
            : base(message)
        {
            _errorCode = errorCode;
            // The step item is rendered with SyntheticTransactionUtility.StandardizeTransaction
            // and trimmed, so a null item throws here instead of being stored.
            _transactionCommandFailure = transactionStepItem.ToString(SyntheticTransactionUtility.StandardizeTransaction).Trim();
            _isErrorInPrevStep = isErrorInPrevStep;
        }
    }
}
