/*
 * Turns a byte count into text with the unit bytes, KB, MB, GB or TB, using binary multiples, two
 * decimals and invariant culture.
 */
using System.Globalization;

namespace PhonebookServer.HttpServer.Server
{
    public class ReadableDataLength
    {
        private ReadableDataLength()
        {
        }

        public static string Calculate(long bytes)
        {
            // The first three limits are 0.96 of the next unit (983.04 = 0.96 × 1024), so 1000
            // bytes gives "0.98 KB". Negative counts stay in bytes. The TB limit is half a TB.
            if (bytes < 983.04)
                return bytes.ToString(CultureInfo.InvariantCulture) + " bytes";
            else if (bytes < 1006632.96)
                return ((decimal)bytes / 1024m).ToString("0.00", CultureInfo.InvariantCulture) + " KB";
            else if (bytes < 1030792151.04)
                return ((decimal)bytes / 1048576m).ToString("0.00", CultureInfo.InvariantCulture) + " MB";
            else if ((decimal)bytes < 549755813888.0m)
                return ((decimal)bytes / 1073741824m).ToString("0.00", CultureInfo.InvariantCulture) + " GB";
            else
                return ((decimal)bytes / 1099511627776m).ToString("0.00", CultureInfo.InvariantCulture) + " TB";
        }
    }
}
