/*
 * Pairs two long ids and prints them as key:value, so Key 12 and Value 5 give "12:5".
 */
namespace MivoRia.Common.Interfaces.Orchestra
{
    public struct OrchestraKeyValueId
    {
        public const char LabelKeySeparator = ':';

        public long Key { get; set; }
        public long Value { get; set; }

        public OrchestraKeyValueId(long key, long value)
        {
            Key = key;
            Value = value;
        }

        public override string ToString()
        {
            return (Key.ToString() + LabelKeySeparator + Value);
        }
    }
}
