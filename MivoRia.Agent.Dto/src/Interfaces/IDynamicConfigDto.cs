/*
 * Contract that splits a raw byte payload into string key/value settings.
 */
#nullable enable


namespace MivoRia.Agent.Dto.Interfaces {
    public interface IDynamicConfigDto {
        IReadOnlyDictionary<string, string> Disassemble(byte[] payload);
    }
}
