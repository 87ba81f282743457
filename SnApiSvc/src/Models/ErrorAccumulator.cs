using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    /// <summary>
    /// The Runtime error(s) class.
    /// This class stores a collection of operation failures and provides
    /// an interface to retrieve its contents
    /// </summary>
    public class ErrorAccumulator : IErrorAccumulator
    {
        /// <summary>
        /// Returns the pending errors and empties the list, so every error reaches exactly one
        /// reply.
        /// </summary>
        public IList<ErrorEntry> GetErrors()
        {
            // With no errors, a single entry with code 0 and message "success" is returned, so a
            // reply never carries an empty error list.
            if( Errors.Count() == 0 )
            {
                ErrorEntry errorEntry = new ErrorEntry()
                {
                    code = 0 ,
                    message = "success",
                };

                return new List<ErrorEntry>() { errorEntry };
            }

            // The list is copied before it is cleared so the returned list is not emptied along
            // with it.
            List<ErrorEntry> errors = new List<ErrorEntry>( Errors );
            Errors.Clear();
            return errors;
        }

        public IList<ErrorEntry> Errors { get; } = new List<ErrorEntry>();
    }
}
