using System;

namespace MivoRia.Hawk.Common.Interfaces.Attributes
{
    /// <summary>
    /// Short key of a partition type or report type; part of the name of the data table that
    /// stores it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field, AllowMultiple = false)]
    public class DataTablePartitionKeyAttribute : Attribute
    {
        public DataTablePartitionKeyAttribute(string key, bool isUnknown = false)
        {
            Key = key;
            IsUnknown = isUnknown;
        }

        public string Key { get; }

        /// <summary>
        /// Marks the key of the value that stands for "no partition" (None).
        /// </summary>
        public bool IsUnknown { get; }
    }

    /// <summary>
    /// Pair of keys naming the test tables of a partition type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class TestDataTablePartitionKeyAttribute : Attribute
    {
        public TestDataTablePartitionKeyAttribute(string key, string testKey)
        {
            Key = key;
            TestKey = testKey;
        }

        public string Key { get; }

        public string TestKey { get; }
    }

    /// <summary>
    /// Second name of an enum member, matched by name lookups besides the member name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class PartitionAttribute : Attribute
    {
        public string Name { get; set; }
    }
}
