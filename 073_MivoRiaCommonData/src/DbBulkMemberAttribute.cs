/*
 * Attribute holding per-member bulk data settings: update type, modify flags (Insert by default),
 * order (255 by default), container and key markers, a maximum length and a name.
 */
using System;
using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Data
{   
    public class DbBulkMemberAttribute : AutoMemberAttribute
    {
        public DataField.UpdateType UpdateType { get; set; } = DataField.UpdateType.None;
        public DataField.ModifyFlags ModifyFlags { get; set; } = DataField.ModifyFlags.Insert;
        public byte Order { get; set; } = 255;
        public bool IsContainer { get; set; }
        public bool IsKey { get; set; }
        public int MaxLength { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Never below 255: an unset MaxLength of 0 gives 255, while 400 stays 400.
        /// </summary>
        internal int MaxLengthToUse => Math.Max(255, MaxLength);
    }
}
