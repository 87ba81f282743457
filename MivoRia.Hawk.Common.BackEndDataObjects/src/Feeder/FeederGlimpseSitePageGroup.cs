using System;
using System.IO;
using MivoRia.Common.Core.IO;
using EF = MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// A page group of a real-user site: records carry its one-byte index, the site resolves it to
    /// the group. Groups are kept in OrderNumber order, the order their path patterns are tried.
    /// </summary>
    public class FeederGlimpseSitePageGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Token { get; set; }
        public byte PageGroupIndex { get; set; }
        public string PathRegexPattern { get; set; }
        public int? PathRegexFlags { get; set; }
        public byte OrderNumber { get; set; }

        public FeederGlimpseSitePageGroup() { }

        public FeederGlimpseSitePageGroup(EF.GlimpseSitePageGroup row)
        {
            Id = row.Id;
            Name = row.Name;
            Token = row.Token;
            PageGroupIndex = row.PageGroupIndex;
            PathRegexPattern = row.PathRegexPattern;
            PathRegexFlags = row.PathRegexFlags;
            OrderNumber = row.OrderNumber;
        }

        /// <summary>
        /// Field order here is the record format and must match ReadNew step for step. Adding,
        /// removing or reordering a field changes what older readers and writers expect.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(Id);
            writer.WriteVarString1(Name);
            writer.WriteVarString1(Token);
            writer.Write(PageGroupIndex);
            writer.WriteVarString1(PathRegexPattern);
            // A null PathRegexFlags is written as -1. ReadNew turns any negative value back into
            // null, so a stored negative flag value does not survive a round trip.
            writer.Write(PathRegexFlags ?? -1);
            writer.Write(OrderNumber);
        }

        public static FeederGlimpseSitePageGroup ReadNew(BinaryReader reader)
        {
            var item = new FeederGlimpseSitePageGroup { Id = reader.ReadInt32(), Name = reader.ReadVarString1(), Token = reader.ReadVarString1(), PageGroupIndex = reader.ReadByte(), PathRegexPattern = reader.ReadVarString1() };
            // Flags are read on their own so the negative sentinel can be mapped to null before
            // OrderNumber is read.
            var flags = reader.ReadInt32();
            item.PathRegexFlags = flags < 0 ? null : flags;
            item.OrderNumber = reader.ReadByte();
            return item;
        }
    }
}
