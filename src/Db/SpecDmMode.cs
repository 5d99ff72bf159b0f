/*
 * Decodes a book id from a raw byte block. The high four bits of the first byte pick the coding,
 * the second byte is the id length, and the id bytes follow.
 */
using System;
using System.Linq;
using System.Text;

namespace Inventory.Db
{
    public static class SpecDmMode
    {
        public static string GetBookId(byte[] data)
        {
            if (data == null || data.Length < 2)
                return null;

            byte coding = (byte)(data[0] >> 4);
            int dataLength = data[1];

            // Null when the block is shorter than its declared length; any bytes past it are
            // ignored.
            if (data.Length < dataLength + 2)
                return null;

            byte[] idArray = new byte[dataLength];
            Array.Copy(data, 2, idArray, 0, dataLength);

            switch (coding)
            {
                case 1:
                    // A big-endian number: 01 2C gives "012c", then "300". More than four bytes
                    // overflow Int32 and throw.
                    return Convert.ToInt32(String.Join("", idArray.Select(x => x.ToString("x2"))), 16).ToString();
                case 2:
                    // Each byte becomes at least two decimal digits: 0C 22 gives "1234".
                    return String.Join("", idArray.Select(x => x.ToString("00")));
                case 3:
                case 4:
                case 5:
                    return GetStringByBits(idArray, (byte)(coding + 2));
                case 6:
                    return Encoding.Unicode.GetString(idArray);
                case 7:
                    return Encoding.UTF8.GetString(idArray);
                default:
                    return null;

            }

        }

        static string GetStringByBits(byte[] array, byte bitLength)
        {
            // Bits are read most significant first, and a tail shorter than one character is
            // dropped. With 5 bits, 08 40 gives codes 1, 1 and 0; each is raised by 64, giving
            // "AA@".
            var bits = String.Join("", array.Select(x => Convert.ToString(x, 2).PadLeft(8, '0')));
            var charCount = bits.Length / bitLength;
            string result = string.Empty;

            for (int i = 0; i < charCount; i++)
            {
                byte code = (byte)(Convert.ToInt32(bits.Substring(i * bitLength, bitLength), 2));
                if (bitLength < 7 && code < 48) code += 64;
                result += Convert.ToChar(code);
            }

            return result;
        }

    }
}
