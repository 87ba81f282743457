/*
 * Holds the shared name strings for the message-type-to-interface and message-type-id-to-type
 * tables.
 */
namespace MivoRia.Agent.Services.MicroserviceProcess.Internal
{
  internal static class RegistrationConstants
  {
    public const string MessageTypeToInterfaceTypeTableName = "MessageTypeToInterfaceTypeTable";

    public const string MessageTypeIdToTypeTableName = "MessageTypeIdToTypeTable";
  }
}
