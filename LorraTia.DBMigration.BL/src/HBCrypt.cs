/*
 * Encrypts and decrypts text or bytes with a key through three reversible stages. nxs_crypt
 * permutes each key-length block of data by the sorted order of the key bytes. It then rotates
 * each block left by 3 bits and XORs it with the key, and finally XORs the whole stream with bytes
 * drawn from three 32-bit sequences seeded by checksums of slices of the key. nxs_decrypt applies
 * the same XOR stream first, then the inverse rotate/XOR, then the inverse permutation. Keys are
 * cut to their first 256 bytes in both directions, and every public wrapper allocates output 8
 * bytes longer than the data and returns only the data-length prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LorraTia.DBMigration.BL
{
    public class HBCrypt
    {
        /// <summary>
        /// BASE is both the modulus of hb_adler32 and, squared, the multiplier in
        /// nxs_cyclic_sequence.
        /// </summary>
        const int BASE = 65521;    /* largest prime smaller than 65536 */
        /// <summary>
        /// Keys longer than this are truncated to it, and it sizes the permutation tables and the
        /// scratch block used when unscrambling.
        /// </summary>
        const int NXS_MAX_KEYLEN = 256;
        /*
         NMAX is the largest n such that 255n(n+1)/2 + (n+1)(BASE-1) <= 2^32-1
         thus the modulus shouldn't be necessary even for the maximum key length.
        */
        const int NMAX = 5552;

        /// <summary>
        /// Encrypts the text's bytes in the system default encoding and returns them as uppercase
        /// hex, two digits per byte with the dashes of BitConverter.ToString removed, so the output
        /// is twice the byte count; a null or empty source or key gives an empty string.
        /// </summary>
        public static String HB_CryptHex(String sSource, string sKey)
        {
            if (!String.IsNullOrEmpty(sSource) && !String.IsNullOrEmpty(sKey))
            {
                var baData = Encoding.Default.GetBytes(sSource);
                var baKey = Encoding.Default.GetBytes(sKey);
                // The 8 spare bytes give nxs_xorcode room to read one position past the data; Take
                // then drops them.
                var baCryptData = new byte[baData.Length + 0x8];
                nxs_crypt(baData, baKey, baCryptData);
                baCryptData = baCryptData.Take(baData.Length).ToArray();

                return BitConverter.ToString(baCryptData).Replace("-", String.Empty);
            }
            return String.Empty;
        }

        /// <summary>
        /// Reverses HB_CryptHex: each pair of hex digits becomes one byte, a trailing odd digit is
        /// ignored because the count is Length / 2, and a non-hex pair makes Convert.ToByte throw a
        /// FormatException. The decrypted bytes are decoded with the default encoding, so both
        /// sides need the same key and the same default encoding.
        /// </summary>
        public static String HB_DecryptHex(String sSource, string sKey)
        {
            if (!String.IsNullOrEmpty(sSource) && !String.IsNullOrEmpty(sKey))
            {
                var baData = Enumerable.Range(0, sSource.Length / 2).Select(i => Convert.ToByte(sSource.Substring(i * 2, 2), 16)).ToArray();
                var baKey = Encoding.Default.GetBytes(sKey);
                var baDeCryptData = new byte[baData.Length + 0x8];
                nxs_decrypt(baData, baKey, baDeCryptData);
                baDeCryptData = baDeCryptData.Take(baData.Length).ToArray();

                return Encoding.Default.GetString(baDeCryptData);
            }
            return String.Empty;
        }

        /// <summary>
        /// Uses code page cp for the source, the key and the output, so the cipher bytes come back
        /// as text in that code page; HB_Decrypt must be given that text and the same cp.
        /// </summary>
        public static String HB_Crypt(String sSource, string sKey, Int32 cp)
        {
            if (!String.IsNullOrEmpty(sSource) && !String.IsNullOrEmpty(sKey))
            {
                var baData = Encoding.GetEncoding(cp).GetBytes(sSource);
                var baKey = Encoding.GetEncoding(cp).GetBytes(sKey);
                var baCryptData = new byte[baData.Length + 0x8];
                nxs_crypt(baData, baKey, baCryptData);
                baCryptData = baCryptData.Take(baData.Length).ToArray();

                return Encoding.GetEncoding(cp).GetString(baCryptData);
            }
            return String.Empty;
        }

        /// <summary>
        /// Byte form: an empty source gives an empty array without the key being read, and
        /// otherwise the result has exactly source.Length bytes.
        /// </summary>
        public static byte[] HB_Crypt(byte[] source, byte[] key)
        {
            var result = new byte[source.Length + 0x8];
            if (source.Length > 0)
            {
                nxs_crypt(source, key, result);
                result = result.Take(source.Length).ToArray();
            }
            else
            {
                result = new byte[0];
            }

            return result;
        }

        /// <summary>
        /// Inverse of the string HB_Crypt: the text is turned back into bytes with code page cp,
        /// decrypted, and decoded with cp again.
        /// </summary>
        public static String HB_Decrypt(String sSource, string sKey, Int32 cp)
        {
            if (!String.IsNullOrEmpty(sSource) && !String.IsNullOrEmpty(sKey))
            {
                var baData = Encoding.GetEncoding(cp).GetBytes(sSource);
                var baKey = Encoding.GetEncoding(cp).GetBytes(sKey);
                var baCryptData = new byte[baData.Length + 0x8];
                nxs_decrypt(baData, baKey, baCryptData);
                baCryptData = baCryptData.Take(baData.Length).ToArray();

                return Encoding.GetEncoding(cp).GetString(baCryptData);
            }
            return String.Empty;
        }

        /// <summary>
        /// Byte form of decryption, with the same empty-input rule and result length as the byte
        /// HB_Crypt.
        /// </summary>
        public static byte[] HB_Decrypt(byte[] source, byte[] key)
        {
            var result = new byte[source.Length + 0x8];
            if (source.Length > 0)
            {
                nxs_decrypt(source, key, result);
                result = result.Take(source.Length).ToArray();
            }
            else
            { 
                result = new byte[0];
            }

            return result;
        }

        /// <summary>
        /// Works on a copy of cipher held in result and runs the stages of nxs_crypt in reverse
        /// order. The key is cut to 256 bytes exactly as nxs_crypt cuts it, so both sides build
        /// identical tables and key streams.
        /// </summary>
        static void nxs_decrypt(byte[] cipher, byte[] key, byte[] result)
        {
            var key_len = key.Length;
            if (key.Length > NXS_MAX_KEYLEN)
            {
                key_len = NXS_MAX_KEYLEN;
                key = key.Take(NXS_MAX_KEYLEN).ToArray();
            }
            cipher.CopyTo(result, 0);
            // The stream from nxs_xorcyclic depends only on the key, so the same call that added
            // it removes it.
            nxs_xorcyclic(result, cipher.Length, key);      /* apply cyclic transformation        */
            nxs_xordecode(result, cipher.Length, key, key_len);
            nxs_unscramble(result, cipher.Length, key, key_len);
        }

        /// <summary>
        /// Undoes nxs_xorcode block by block: each byte is XORed with its key byte and shifted
        /// right by 3 bits. Its top 3 bits come from lb, the low 3 bits of the previous byte. For
        /// the first byte of a block, lb is primed from the block's last byte after its XOR, which
        /// completes a right rotation of the whole block.
        /// </summary>
        static void nxs_xordecode(byte[] cipher, int cipherlen, byte[] key, int keylen)
        {
            var sum = 0;    /*  data, key  and result scan counters          */
            var key_num = 0;               /*  variable key scan counter       */
            byte lb;                         /*  low order bits from current byte*/

            if (keylen > (cipherlen - sum)) keylen = cipherlen - sum; /* tollerate keylen > cipherlen    */
            lb = (byte)((cipher[keylen - 1] ^ key[keylen - 1]) << 5);/* initialize "rotating carry"     */
            while (sum < cipherlen)
            {
                cipher[sum] ^= key[key_num];                /* apply cypher once               */
                var nlb = (byte)(cipher[sum] << 5);        /* set up for next round           */
                cipher[sum] = (byte)(cipher[sum] >> 3);    /* move bits into place            */
                cipher[sum] |= lb;                          /* add bits from previous byte     */
                lb = nlb;                                   /* save bits for next round        */
                key_num++;                                          /* advance cypher key counter      */
                sum++;                                              /* advance source data scan        */
                // At each key-length boundary the key index restarts, and keylen shrinks to the
                // bytes left. A final block shorter than the key therefore takes its carry from
                // the data's last byte, where nxs_xorcode wrapped.
                if (key_num == keylen && sum < cipherlen)            /* recycle cypher key if required  */
                {
                    key_num = 0;                                         /* reset key scan index            */
                    if (keylen > (cipherlen - sum)) keylen = cipherlen - sum; /* tollerate keylen > srclen       */
                    lb = (byte)((cipher[sum + keylen - 1] ^ key[keylen - 1]) << 5);/* initialize "rotating carry"     */
                }
            }
        }

        /// <summary>
        /// XORs the data with a byte stream built only from the key, so the same call both applies
        /// and removes it. Every 12-byte group uses the four bytes of cp, then d1, then e1, lowest
        /// byte first, and then all three sequences advance one step.
        /// </summary>
        static void nxs_xorcyclic(byte[] cipher, int sourcelen, byte[] key)
        {
            uint sum = 0;                               /*  position within the 12 byte cycle */
            // The three seeds checksum overlapping slices of the key: all but the last two bytes,
            // all but the first two and last two, and all but the first and last. Each seed is 1
            // when the key is too short for its slice; a key under 2 bytes thus starts every
            // sequence at 0xFFE20000, and the first four stream bytes are 00 00 E2 FF.
            var chk_sum = key.Length >= 2 ? hb_adler32(0, key, 0, key.Length - 2) : 1;
            var a1 = key.Length >= 4 ? hb_adler32(0, key, 2, key.Length - 4) : 1;
            var a2 = key.Length >= 2 ? hb_adler32(0, key, 1, key.Length - 2) : 1;
            // Each sequence is stepped once from its seed before any byte is used. cp, d1 and e1
            // are working copies divided down one byte at a time, while chk_sum, a1 and a2 keep
            // the full values for the next step.
            var cp = chk_sum = nxs_cyclic_sequence(chk_sum);
            var d1 = a1 = nxs_cyclic_sequence(a1);
            var e1 = a2 = nxs_cyclic_sequence(a2);

            uint cJ = 0;                                 /*  source data scan counter        */
            while (cJ < sourcelen)
            {
                if (sum < 4)
                {
                    cipher[cJ] ^= (byte)(cp % 256);
                    cp /= 256;
                }
                else if (sum < 8)
                {
                    cipher[cJ] ^= (byte)(d1 % 256);
                    d1 /= 256;
                }
                else
                {
                    cipher[cJ] ^= (byte)(e1 % 256);
                    e1 /= 256;
                }
                sum++;
                cJ++;
                if (sum == 12)
                {
                    sum = 0;
                    cp = chk_sum = nxs_cyclic_sequence(chk_sum);
                    d1 = a1 = nxs_cyclic_sequence(a1);
                    e1 = a2 = nxs_cyclic_sequence(a2);
                }
            }
        }

        /// <summary>
        /// Steps a sequence value: the low 16 bits times BASE squared supply the high half of the
        /// 32-bit result, and the high 16 bits times BASE squared supply its low half. From 1: 1 *
        /// 65521 * 65521 = 4293001441 = 0xFFE200E1, whose high half gives 0xFFE20000, and the zero
        /// high input adds nothing.
        /// </summary>
        private static uint nxs_cyclic_sequence(uint input)
        {
            uint low = input & 0xffff;
            uint high = input >> 16;
            var ir = low * BASE * BASE;
            var ir2 = ir & 0xffff0000;
            var ir3 = high * BASE * BASE & 0xffff;
            return ir3 | ir2;
        }

        /// <summary>
        /// Inverse of nxs_scramble with the same split. Whole key-length blocks use the table from
        /// the key, and the remaining cipherlen % keylen bytes use a table rebuilt from that many
        /// leading key bytes; for 10 bytes and a 4-byte key, bytes 0–7 form two blocks and bytes
        /// 8–9 use a table from key bytes 0–1.
        /// </summary>
        static void nxs_unscramble(byte[] cipher, int cipherlen, byte[] key, int keylen)
        {
            var scramble = new int[NXS_MAX_KEYLEN];
            if (keylen > NXS_MAX_KEYLEN) keylen = NXS_MAX_KEYLEN;
            if (keylen > cipherlen) keylen = cipherlen;  /* tollerate keylen > srclen    */

            nxs_make_scramble(scramble, key, keylen);
            var size = keylen > 0 ? cipherlen / keylen : 0;
            size *= keylen;

            nxs_partial_unscramble(cipher, 0, scramble, size, keylen);

            // When cipherlen is a multiple of keylen this becomes 0, and the second pass does
            // nothing.
            keylen = cipherlen - size;                  /* r = remainder size           */
            nxs_make_scramble(scramble, key, keylen);
            nxs_partial_unscramble(cipher, size, scramble, keylen, keylen);
        }

        /// <summary>
        /// Output position k of each block reads position scramble[k]. The block is gathered into a
        /// scratch buffer and only then copied back over itself, because writing in place would
        /// overwrite bytes not yet read.
        /// </summary>
        static void nxs_partial_unscramble(byte[] cipher, int offset, int[] scramble, int len, int keylen)
        {
            // hack: can't know buffer safe size
            var result = new byte[NXS_MAX_KEYLEN];
            var j = offset;             /*  data item being scrambled.                      */
            ushort k = 0;               /*  scramble display pointer. Point to the result   */
            // j - offset + k counts the bytes handled so far in this call, so the loop stops after
            // len bytes.
            while (j - offset + k < len)
            {
                result[k] = cipher[j + scramble[k]];
                k++;
                if (k >= keylen)
                {
                    Array.ConstrainedCopy(result, 0, cipher, j, keylen);
                    k = 0;
                    j += keylen;
                }
            }
        }

        /// <summary>
        /// Fills scramble[0..keylen) with the indices 0..keylen-1, ordered so the key bytes they
        /// point to ascend. After each swap, j is reset to i so position i is compared again from i
        /// + 1. For key bytes {30, 10, 20} the table becomes {1, 2, 0}, and entries from keylen up
        /// keep whatever they held.
        /// </summary>
        static void nxs_make_scramble(int[] scramble, byte[] key, int keylen)
        {
            /*----------------------------------------------------------------*/
            /*  scramble is a display pointer for convenience of programing   */
            /*  feel free to change this algorith if you know what you are    */
            /*  doing. This one has far from optimum performance              */
            /*                                                                */
            /*  The result is a pointer to the same positions scrambled,      */
            /*  it means that scramble [i] tell you what position it should   */
            /*  access. The actual relocation is made by nxs_crypt function   */
            /*----------------------------------------------------------------*/
            int i = 0,
                j = 0;
            int dummy;

            for (; i < keylen; i++) scramble[i] = i;

            for (i = 0; i < keylen; i++)
            {
                for (j = i + 1; j < keylen; j++)
                {
                    if (key[scramble[j]] < key[scramble[i]])
                    {
                        dummy = scramble[j];
                        scramble[j] = scramble[i];
                        scramble[i] = dummy;
                        j = i;
                    }
                }
            }
        }

        /// <summary>
        /// All three stages work in result in this order, and nxs_decrypt depends on undoing them
        /// in exactly the reverse order.
        /// </summary>
        static void nxs_crypt(byte[] source, byte[] key, byte[] result)
        {
            if (key.Length > NXS_MAX_KEYLEN)
            {
                key = key.Take(NXS_MAX_KEYLEN).ToArray();
            }
            var key_len = key.Length;
            source.CopyTo(result, 0);

            nxs_scramble(source, source.Length, key, key_len, result);
            nxs_xorcode(result, source.Length, key, key_len);
            nxs_xorcyclic(result, source.Length, key);
        }

        /// <summary>
        /// Source byte k of each block lands at position scramble[k] of the same block, so with
        /// table {1, 2, 0} "ABC" becomes "CAB". A key longer than the data is clamped to the data
        /// length, giving one block keyed by the first srclen key bytes.
        /// </summary>
        static void nxs_scramble(byte[] source, int srclen, byte[] key, int keylen, byte[] cipher)
        {
            /* init variables */
            var scramble = new int[NXS_MAX_KEYLEN];

            if (keylen > NXS_MAX_KEYLEN) keylen = NXS_MAX_KEYLEN;
            if (keylen > srclen) keylen = srclen; /* tollerate keylen > srclen    */
            
            nxs_make_scramble(scramble, key, keylen);
            var size = keylen > 0 ? srclen / keylen : 0;
            size *= keylen;

            nxs_partial_scramble(source, cipher, 0, scramble, size, keylen);

            keylen = srclen - size;
            nxs_make_scramble(scramble, key, keylen);
            nxs_partial_scramble(source, cipher, size, scramble, keylen, keylen);
        }

        /// <summary>
        /// Reads from source and writes to cipher, so unlike the unscramble step no scratch buffer
        /// is needed.
        /// </summary>
        static void nxs_partial_scramble(byte[] source, byte[] cipher, int offset, int[] scramble, int len, int keylen)
        {
            var j = offset;     /*  cipher data item being scrambled.               */
            ushort k = 0;       /*  scramble display pointer. Point to the result   */
            while (j - offset + k < len)
            {
                cipher[j + scramble[k]] = source[j + k];
                k++;
                if (k >= keylen)
                {
                    k = 0;
                    j += keylen;
                }
            }
        }

        /// <summary>
        /// Rotates each key-length block left by 3 bits, then XORs each byte with its key byte.
        /// Every byte takes the top 3 bits of the next byte, except the last byte of a block or of
        /// the data, which takes the saved top bits of the block's first byte. With key {0x01,
        /// 0x02}, data {0x21, 0x40} becomes {0x0B, 0x03}: 0x21 &lt;&lt; 3 gives 0x08, plus 0x40
        /// &gt;&gt; 5 = 2 gives 0x0A, and XOR 0x01 gives 0x0B; 0x40 &lt;&lt; 3 gives 0x00, plus lb
        /// = 1 and XOR 0x02, gives 0x03.
        /// </summary>
        static void nxs_xorcode(byte[] cipher, int cipherlen, byte[] key, int keylen)
        {
            var sum = 0;    /*  data, key  and result scan counters          */
            var key_num = 0;               /*  variable key scan counter       */
            // lb keeps the first byte's top bits before that byte is overwritten, because the
            // block's last byte needs them.
            var lb = (byte)(cipher[0] >> 5);/*  low order bits from current byte*/
            while (sum < cipherlen)
            {
                cipher[sum] = (byte)(cipher[sum] << 3);    /* move bits out of the way        */
                if (key_num != keylen - 1 && sum != cipherlen - 1)
                {
                    cipher[sum] |= (byte)(cipher[sum + 1] >> 5);
                }
                else
                {
                    cipher[sum] |= lb;
                }
                /* apply cypher once               */
                cipher[sum] ^= key[key_num];

                key_num++;                                          /* advance cypher key counter      */
                sum++;                                              /* advance source data scan        */
                if (key_num == keylen)                               /* recycle cypher key              */
                {
                    key_num = 0;                                         /* reset key scan index            */
                    // After the final byte of data whose length is a multiple of keylen, sum
                    // equals cipherlen, so this reads one byte past the data; the 8 extra bytes in
                    // the callers' buffers keep that read in range.
                    lb = (byte)(cipher[sum] >> 5);  /*    set up for next round        */
                }
            }
        }


        /// <summary>
        /// Continues a checksum from adler, whose low and high 16 bits restart Sum1 and Sum2. It
        /// processes len bytes from offset in chunks of at most NMAX, reduces both sums mod BASE
        /// after each chunk, and packs them back as Sum2 &lt;&lt; 16 | Sum1. A null buf or a len of
        /// 0 or less returns adler unchanged.
        /// </summary>
        public static uint hb_adler32(uint adler, byte[] buf, int offset, int len)
        {
            
            uint Sum1 = adler & 0xffff;
            uint Sum2 = (adler >> 16) & 0xffff;

            Action<int> LOOP_DO1 = (i) => { Sum1 += buf[i]; Sum2 += Sum1; };

            Action<int> LOOP_DO16 = (i) =>
            {
                LOOP_DO1(i);
                LOOP_DO1(i + 8);
            };

            if (buf != null && len > 0)
            {
                // k is not reset between chunks, so each chunk continues where the previous one
                // stopped.
                var k = 0;
                do
                {
                    int n = len < NMAX ? len : NMAX; /* at most NMAX unmodulated sums   */
                    len -= n;

                    if (n >= 16)
                    {
                        do
                        {
                            LOOP_DO16(offset + k);
                            k += 16;
                            n -= 16;
                        }
                        while (n >= 16);
                    }
                    // The bytes left after the 16-byte steps are added one at a time, with Sum2
                    // accumulating each new Sum1.
                    if (n > 0)
                    {
                        do
                        {
                            Sum1 += buf[offset + k++];
                            Sum2 += Sum1;
                        } while (--n > 0);
                    }

                    Sum1 %= BASE;
                    Sum2 %= BASE;


                } while (len > 0);
            }

            return (Sum2 << 16) | Sum1;
        }

    }
}
