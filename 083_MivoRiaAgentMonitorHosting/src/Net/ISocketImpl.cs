using System.Net.Sockets;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
   // Used to access the implementation object in the "wrapper" de-facto "adapter" implementation classes.
   internal interface ISocketImpl
   {
      /// <summary>
      /// Exposes the raw Socket so the Client setters can unwrap it.
      /// </summary>
      Socket Socket
         {
         get;
         }
   }
}
