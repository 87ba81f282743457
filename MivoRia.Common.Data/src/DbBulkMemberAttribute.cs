using MivoRia.Common.Core.IO;
using System;
using System.Data;

namespace MivoRia.Common.Data
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class DbBulkMemberAttribute : AutoMemberAttribute
    {
        /// <summary>
        /// Indicates the member holds another auto object
        /// </summary>
        public bool IsContainer { get; set; }

        /// <summary>
        /// Indicates the key member (like an ID column), used for Update, Upsert, etc.
        /// </summary>
        public bool IsKey { get; set; }


        /// <summary>
        ///Max length of the string before it gets truncated when saving to DB.
        ///This is the max string length, not the column setting.
        /// </summary>
        public int MaxLength { get; set; } = 0;

        internal int MaxLengthToUse
        {
            // Never below 255: a smaller MaxLength is raised to 255, and 0 means 255.
            get { return Math.Max(255, MaxLength); }
        }


        public string Name { get; set; }

        /// <summary>
        /// Defaults to 255, the largest byte value.
        /// </summary>
        public byte Order { get; set; } = 255;


        /// <summary>
        /// Defaults to Insert unless set otherwise.
        /// </summary>
        public DataField.ModifyFlags ModifyFlags { get; set; } = DataField.ModifyFlags.Insert;

        public DataField.UpdateType UpdateType { get; set; }
    }
}
