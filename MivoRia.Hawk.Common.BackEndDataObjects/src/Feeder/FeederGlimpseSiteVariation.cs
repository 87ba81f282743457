using System.IO;
using MivoRia.Common.Core.IO;
using EF = MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// A variation (A/B label) of a real-user site: records carry its one-byte index, the site
    /// resolves it to the variation.
    /// </summary>
    public class FeederGlimpseSiteVariation
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Token { get; set; }
        public byte VariationIndex { get; set; }

        public FeederGlimpseSiteVariation() { }

        public FeederGlimpseSiteVariation(EF.GlimpseSiteVariation row)
        {
            Id = row.Id;
            Name = row.Name;
            Token = row.Token;
            VariationIndex = row.VariationIndex;
        }

        /// <summary>
        /// Field order is the record format and must match ReadNew. The record carries no length,
        /// so a reader and writer that disagree misread every later field.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(Id);
            writer.WriteVarString1(Name);
            writer.WriteVarString1(Token);
            writer.Write(VariationIndex);
        }

        /// <summary>
        /// Reads in exactly the order Write writes.
        /// </summary>
        public static FeederGlimpseSiteVariation ReadNew(BinaryReader reader)
        {
            return new FeederGlimpseSiteVariation { Id = reader.ReadInt32(), Name = reader.ReadVarString1(), Token = reader.ReadVarString1(), VariationIndex = reader.ReadByte() };
        }
    }
}
