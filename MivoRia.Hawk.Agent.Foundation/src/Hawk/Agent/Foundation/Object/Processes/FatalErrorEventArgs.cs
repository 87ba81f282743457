/*
 * Carries a failure message and the exception behind it, which may be null, to FatalErrorOccurred
 * subscribers.
 */
namespace MivoRia.Hawk.Agent.Foundation.Object.Processes
{
    public class FatalErrorEventArgs : System.EventArgs
    {
        public string ErrorString;
        public System.Exception ExceptionObject;

        public FatalErrorEventArgs(string error, System.Exception e)
        {
            ErrorString = error;
            ExceptionObject = e;
        }
    }
}
