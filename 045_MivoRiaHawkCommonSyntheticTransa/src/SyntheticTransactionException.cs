/*
 * Exception for a failed synthetic transaction that carries a WinHttpErrorCode, the text of the
 * transaction command that failed (when it is known) and a flag saying whether the error belongs
 * to the previous step. The properties are read-only, so the constructor used fixes every value.
 * The parameterless constructor leaves the code at its default, the text null and the flag false.
 */
using System;

using MivoRia.Common.Core.Objects;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
    [Serializable]
    public class SyntheticTransactionException : Exception
    {
        #region Fields
        private WinHttpErrorCode _errorCode;
        private string _transactionCommandFailure;
        private bool _isErrorInPrevStep;
        #endregion

        #region Properties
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
        #endregion

        #region Constructor & Destructor
        public SyntheticTransactionException()
        {
        }


        public SyntheticTransactionException(WinHttpErrorCode errorCode, string message)
            : base(message)
        {
            _errorCode = errorCode;
        }


        public SyntheticTransactionException(WinHttpErrorCode errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            _errorCode = errorCode;
        }


        /// <summary>
        /// Stores the command text exactly as given, without trimming, unlike the overload that
        /// takes a step item.
        /// </summary>
        public SyntheticTransactionException(
            WinHttpErrorCode errorCode,
            string message,
            string transactionCommandFailure,
            bool isErrorInPrevStep = false)
            : base(message)
        {
            _errorCode = errorCode;
            _transactionCommandFailure = transactionCommandFailure;
            _isErrorInPrevStep = isErrorInPrevStep;
        }


        public SyntheticTransactionException(
            WinHttpErrorCode errorCode,
            string message,
            SyntheticTransactionStepItem transactionStepItem,
            bool isErrorInPrevStep = false)
            : base(message)
        {
            _errorCode = errorCode;
            // transactionStepItem must not be null because ToString is called on it. The stored
            // text is the step rendered in standardized form, with leading and trailing whitespace
            // trimmed.
            _transactionCommandFailure = transactionStepItem.ToString(SyntheticTransactionUtility.StandardizeTransaction).Trim();
            _isErrorInPrevStep = isErrorInPrevStep;
        }
        #endregion
    }
}
