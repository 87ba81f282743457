/*
 * Masks that choose which WinHTTP status callbacks fire. Each of the first six covers a pair of
 * WinHttpCallbackStatus bits, e.g. ConnectToServer 0xc = ConnectingToServer 0x4 |
 * ConnectedToServer 0x8. AllCompletions 0x7E0000 joins the six completion bits from
 * HeadersAvailable through SendRequestComplete.
 */
namespace MivoRia.Common.Interfaces.Core
{
   using System;

   [CLSCompliant(false)]
   public enum WinHttpCallbackFlag : uint
   {
      ResolveName = 0x00000003,
      ConnectToServer = 0x0000000c,
      SendRequest = 0x00000030,
      ReceiveResponse = 0x000000c0,
      CloseConnection = 0x00000300,
      Handles = 0x00000c00,
      DetectingProxy = 0x00001000,
      Redirect = 0x00004000,
      IntermediateResponse = 0x00008000,
      SecureFailure = 0x00010000,
      SendRequestComplete = 0x00400000,
      HeadersAvailable = 0x00020000,
      DataAvailable = 0x00040000,
      ReadComplete = 0x00080000,
      WriteComplete = 0x00100000,
      RequestError = 0x00200000,
      AllCompletions = 0x007E0000,
      AllNotifications = 0xffffffff
   }
}
