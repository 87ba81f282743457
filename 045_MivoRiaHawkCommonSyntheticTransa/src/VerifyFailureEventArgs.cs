/*
 * Event data carrying one command string, set at construction and readable through Command.
 */
using System;

namespace MivoRia.Hawk.Common.Synthetic.Transaction
{
    public class VerifyFailureEventArgs : EventArgs
    {
        private string _command;

        public string Command => _command;

        public VerifyFailureEventArgs(string command)
        {
            _command = command;
        }
    }
}
