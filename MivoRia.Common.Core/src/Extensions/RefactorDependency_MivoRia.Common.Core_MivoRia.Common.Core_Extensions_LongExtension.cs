/*
 * Formats a byte count as a short size string in binary units, each unit 1024 times the last.
 */
namespace MivoRia.Common.Core.Extensions
{
    public static class LongEx
    {
        public static string FormatAsSize(this long Bytes, byte decimals = 2)
        {
            // decimals 0 gives #, 1 gives #.#, 2 gives #.##, and any higher value #.###; the #
            // digits drop trailing zeros.
            string decFormat = (decimals > 0 ?
                (decimals == 2 ? "#.##" : (decimals == 1 ? "#.#" : "#.###")) : "#");

            // Values below 1024, negatives included, print as whole bytes; otherwise e.g. 1536
            // divides by 1024 to 1.5 and prints 1.5 KB with the current culture's decimal
            // separator.
            if (Bytes < 1024)                                       //bytes digits
                return Bytes.ToString() + " B";
            else if (Bytes < 1048576)                               //kb digits
                return ((double)Bytes / 1024.0).ToString(decFormat) + " KB";
            else if (Bytes < 1073741824)                            //mb digits
                return ((double)Bytes / 1048576.0).ToString(decFormat) + " MB";
            else if (Bytes < 1099511627776)                     //gb digits
                return ((double)Bytes / 1073741824.0).ToString(decFormat) + " GB";
            else if (Bytes < 1125899906842624)                  //tb digits
                return ((double)Bytes / 1099511627776.0).ToString(decFormat) + " TB";
            else                                                    //pb digits
                return ((double)Bytes / 1125899906842624.0).ToString(decFormat) + " PB";
        }

    }
}
