using System;

namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
    /// <summary>
    /// Event parameters for the verification failure event.
    /// </summary>
    public class VerifyFailureEventArgs : EventArgs
    {
        private string _command;
        /// <summary>
        /// The command that was being verified when the verification failed.
        /// </summary>
        public string Command
        {
            get { return _command; }
        }

        /// <summary>
        /// Initializes a new instance of the VerifyFailureEventArgs class.
        /// </summary>
        /// <param name="command"></param>
        public VerifyFailureEventArgs(string command)
        {
            // The command is stored as given and may be null or empty, and it cannot be changed
            // after construction.
            _command = command;
        }
    }
}
