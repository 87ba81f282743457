/*
 * Test id kinds valued by their initial letter's char code; Invalid is zero.
 */
namespace MivoRia.Agent.Domain.ValueTypes.Tests {
    public enum TestIdType {
        Invalid = 0,
        Scheduled = (int) 'S',
        Instant = (int) 'I',
        Manual = (int) 'M',
    }
}
