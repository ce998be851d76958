/*
 * Computes a CRC-32 checksum over the UTF-8 bytes of a string using a 256-entry lookup table built
 * once per process. ComputeHash returns null for null input, and "123456789" gives 0xCBF43926.
 */
using System.Text;

namespace jalrobex.Exports.Common.Helpers
{
    /// <summary>
    /// CRC-32 (IEEE 802.3) of a string's UTF-8 bytes.
    /// </summary>
    public class CRC32
    {
        private static readonly uint[] _table = CreateTable();

        public uint? ComputeHash(string value)
        {
            if (value == null)
            {
                return null;
            }
            // The register starts as all ones and is inverted at the end, which is the standard
            // pre- and post-conditioning of this checksum.
            var crc = 0xFFFFFFFFu;
            foreach (var b in Encoding.UTF8.GetBytes(value))
            {
                crc = _table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return ~crc;
        }

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                var entry = i;
                for (var bit = 0; bit < 8; bit++)
                {
                    entry = (entry & 1) == 1 ? 0xEDB88320u ^ (entry >> 1) : entry >> 1;
                }
                table[i] = entry;
            }
            return table;
        }
    }
}
