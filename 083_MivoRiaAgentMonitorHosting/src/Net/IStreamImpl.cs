using System.IO;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
   // Used to access the implementation object in the "wrapper" de-facto "adapter" implementation classes.
   internal interface IStreamImpl
   {
      /// <summary>
      /// Exposes the raw Stream so CopyTo can unwrap the destination.
      /// </summary>
      Stream Stream
         {
         get;
         }
   }
}
