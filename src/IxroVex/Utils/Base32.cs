using System.Text;

namespace IxroVex.Utils
{
    public static class Base32
    {
        private const string Alphabet = "abcdefghijklmnopqrstuvwxyz234567";

        /// <summary>
        /// RFC 4648 base32 of the UTF-8 bytes of the text, lower case, without padding
        /// (the encoding of Tormera user names in XMPP and mapper URLs: "test" gives "orsxg5a").
        /// </summary>
        public static string Encode(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            // Capacity is the exact output length, bits rounded up to 5-bit groups: 4 bytes give
            // (32 + 4) / 5 = 7 characters.
            StringBuilder encoded = new StringBuilder((bytes.Length * 8 + 4) / 5);
            int buffer = 0;
            int bitsInBuffer = 0;
            foreach (byte b in bytes)
            {
                // High bits shift out of the int, but at most the lowest 12 are ever read, so
                // losing them does no harm.
                buffer = (buffer << 8) | b;
                bitsInBuffer += 8;
                while (bitsInBuffer >= 5)
                {
                    bitsInBuffer -= 5;
                    encoded.Append(Alphabet[(buffer >> bitsInBuffer) & 0x1f]);
                }
            }
            if (bitsInBuffer > 0)
            {
                // Left-over bits are padded with zero bits on the right to fill the last
                // character, and no '=' padding follows.
                encoded.Append(Alphabet[(buffer << (5 - bitsInBuffer)) & 0x1f]);
            }
            return encoded.ToString();
        }
    }
}
