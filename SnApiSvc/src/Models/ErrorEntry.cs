namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    //
    // Define a error entry model
    //
    public class ErrorEntry
    {
        //
        // Error code
        //
        public int code
        {
            // Codes in use include 0 for success, and 202 and 400 for failures.
            get;
            set;
        }

        //
        // Error message
        //
        public string message
        {
            get;
            set;
        }
    }
}
