#region Using Directives 

using System; 
using System.Text; 
using System.Security.Cryptography;
using System.Linq;

#endregion

namespace LorraTia.Common {
public class HBCrypt {
 private const int BASE = 65521; // largest prime smaller than 65536
 private const int NXS_MAX_KEYLEN  = 256;
 private const int NMAX = 5552;


 public static string HB_CryptHex(string sSource, string sKey)
 {
     if (!String.IsNullOrEmpty(sSource) && !String.IsNullOrEmpty(sKey))
     {

         byte[] source = Encoding.Default.GetBytes(sSource);
         byte[] key = Encoding.Default.GetBytes(sKey);
         byte[] result = new byte[source.Length + 8];
         nxs_crypt(source, key, result);
         result = result.Take(source.Length).ToArray();
         return BitConverter.ToString(result).Replace("-", string.Empty);
     }
     else
     {
         return string.Empty;
     }
 }

 public static string HB_DecryptHex(string sSource, string sKey)
 {
     if (String.IsNullOrEmpty(sSource) == false && String.IsNullOrEmpty(sKey) == false)
     {
         byte[] source = Enumerable.Range(0, sSource.Length / 2).Select(x => Convert.ToByte(sSource.Substring(x * 2, 2), 16)).ToArray();
         byte[] key = Encoding.Default.GetBytes(sKey);
         byte[] result = new byte[source.Length + 8];
         nxs_decrypt(source, key, result);
         result = result.Take(source.Length).ToArray();
         return Encoding.Default.GetString(result);
     }
     else
     {
         return String.Empty;
     }
 }

    public static string HB_CryptBase64(string sSource, string sKey)
    {
        if (String.IsNullOrEmpty(sSource) || String.IsNullOrEmpty(sKey))
            return String.Empty;
        return Convert.ToBase64String(HB_Crypt(Encoding.Default.GetBytes(sSource), Encoding.Default.GetBytes(sKey)));
    }

    public static string HB_DecryptBase64(string sSource, string sKey)
    {
        if (String.IsNullOrEmpty(sSource) || String.IsNullOrEmpty(sKey))
            return String.Empty;
        return Encoding.Default.GetString(HB_Decrypt(Convert.FromBase64String(sSource), Encoding.Default.GetBytes(sKey)));
    }

    public static string HB_Crypt(string sSource, string sKey, int cp) {
        if (!String.IsNullOrEmpty(sSource) && !String.IsNullOrEmpty(sKey)) {
            byte[] source = Encoding.GetEncoding(cp).GetBytes(sSource);
            byte[] key = Encoding.GetEncoding(cp).GetBytes(sKey);
            byte[] result = new byte[source.Length + 8];
            nxs_crypt(source, key, result);
            result = result.Take(source.Length).ToArray();
            return Encoding.GetEncoding(cp).GetString(result);
        } else {
            return String.Empty;
        }
    }
    public static byte[] HB_Crypt(byte[] source, byte[] key) {
        byte[] result = new byte[source.Length + 8];
        if (source.Length > 0) {
            nxs_crypt(source, key, result);
            result = result.Take(source.Length).ToArray();
        } else {
            result = new byte[0];
        }
        return result;
    }

    public static string HB_Decrypt(string sSource, string sKey, int cp) {
        if (!String.IsNullOrEmpty(sSource) && !String.IsNullOrEmpty(sKey)) {
            byte[] source = Encoding.GetEncoding(cp).GetBytes(sSource);
            byte[] key = Encoding.GetEncoding(cp).GetBytes(sKey);
            byte[] result = new byte[source.Length + 8];
            nxs_decrypt(source, key, result);
            result = result.Take(source.Length).ToArray();
            return Encoding.GetEncoding(cp).GetString(result);
        } else {
            return String.Empty;
        }
    }

    public static byte[] HB_Decrypt(byte[] source, byte[] key) {
        byte[] result = new byte[source.Length + 8];
        if (source.Length > 0) {
            nxs_decrypt(source, key, result);
            result = result.Take(source.Length).ToArray();
        } else {
            result = new byte[0];
        }
        return result;
    }

 private static void nxs_decrypt(byte[] cipher, byte[] key, byte[] result)
 {
     int originalkeylen = key.Length;
     if (key.Length > NXS_MAX_KEYLEN)
     {
         // practical max keylen
         originalkeylen = NXS_MAX_KEYLEN;
         key = key.Take(NXS_MAX_KEYLEN).ToArray();
     }

     cipher.CopyTo(result, 0);
     nxs_xorcyclic(result, cipher.Length, key);
     nxs_xordecode(result, cipher.Length, key, originalkeylen);
     nxs_unscramble(result, cipher.Length, key, originalkeylen);
 }

 private static void nxs_xordecode(byte[] cipher, int cipherlen, byte[] key, int keylen)
 {
     // does compression from 8-bit to 5-bit. keylen<=256 as an int for efficiency.
     int i = 0; // cipher index
     int j = 0; // key index
     byte s, c;

     // it makes the code simpler
     if (keylen > cipherlen - i) keylen = cipherlen - i;

     // fast forward the end of the cipher so that lastch is in cipher[cipherlen-1]
     c = (byte)((cipher[keylen - 1] ^ key[keylen - 1]) << 5);

     // each byte of the 5-bit records contains three bits from the next 8-bit char, and two bits (0/3%, 1/2%, 2/2%, 3/3%)
     // from the subsequent record.
     while (i < cipherlen)
     // lastch has three zeros because key bytes are limited to 243.
     // that is why we shift their xor value right by 3 not 2.
     {
         // no need to mask the xor value left because it is limited to 243 and hence highest order 3 bits are 0s.
         cipher[i] ^= key[j];
         s = (byte)(cipher[i] << 5); // extract 3 desired bits
         cipher[i] >>= 3; // 0/3 cipher received 000
         cipher[i] |= c; // left shifted three bits from the left of the source
         c = s; // overflown 3 bits of the source zero-extended to 5 bits
        
         j++; i++;

         if (j == keylen && i < cipherlen) {
             j = 0; // recycle the key
             if (keylen > cipherlen - i) {
                 keylen = cipherlen - i;
             }
             c = (byte)((cipher[i + keylen - 1] ^ key[keylen - 1]) << 5);
         }
     }
 }





private static void nxs_xorcyclic(byte[] cipher, int sourcelen, byte[] key) {
	uint i = 0;
	uint j = 0;
	uint s, z, w;
    int keyLength = key.Length;

        s=(uint)((key.Length >=2)?(int)hb_adler32(0, key, 0, keyLength - 2):1);
        z=(uint)((key.Length >= 4) ? (int)hb_adler32(0, key, 2, keyLength - 4) : 1);
        w=(uint)((key.Length >= 2) ? (int)hb_adler32(0, key, 1, keyLength - 2) : 1);

	uint ss = s = nxs_cyclic_sequence(s);
	uint zz = z = nxs_cyclic_sequence(z);
	uint ww = w = nxs_cyclic_sequence(w);

	while (i < sourcelen) {
		if (j < 4) {
			cipher[i] ^= (byte)((ss) % 256);
			ss /= 256;
		} else if (j < 8) {
			cipher[i] ^= (byte)((zz) % 256);
			zz /= 256;
		} else {
			cipher[i] ^= (byte)((ww) % 256);
			ww /= 256;
		}
		j++; i++;
		if (j == 12) {
			j = 0;
			ss = s = nxs_cyclic_sequence(s);
			zz = z = nxs_cyclic_sequence(z);
			ww = w = nxs_cyclic_sequence(w);
		}
	}
}

private static uint nxs_cyclic_sequence(uint input) {
	uint low = input & 0x0000ffff;
	uint high = (input >> 16);
	return ((high * BASE * BASE) & 0x0000ffff) | ((low * BASE * BASE) & 0xffff0000);
}

 private static void nxs_unscramble(byte[] cipher, int cipherlen, byte[] key, int keylen)
 {
     int[] scrambleA = new int[NXS_MAX_KEYLEN];
     // limit unscrambling to practical maximum key length and message length
     if (keylen > NXS_MAX_KEYLEN) keylen = NXS_MAX_KEYLEN;
     if (keylen > cipherlen) keylen = cipherlen;
     nxs_make_scramble(scrambleA, key, keylen);

     // partially unscramble message (from the start to a multiple of keylen)
     int partLen = keylen > 0 ? cipherlen / keylen * keylen : 0;
     nxs_partial_unscramble(cipher, 0, scrambleA, partLen, keylen);
     // if there is a partial block left, unscramble that too
     keylen = cipherlen - partLen;
     nxs_make_scramble(scrambleA, key, keylen);
     nxs_partial_unscramble(cipher, partLen, scrambleA, keylen, keylen);
 }

 private static void nxs_partial_unscramble(byte[] cipher, int offset, int[] scramble, int len, int keylen)
 {
     byte[] tempA = new byte[NXS_MAX_KEYLEN];
     int i = offset;
     ushort j = 0;
     while (i - offset + j < len)
     {
         tempA[j] = cipher[i + scramble[j]];
         j++;
         if (j >= keylen)
         {
             Array.ConstrainedCopy(tempA, 0, cipher, i, keylen);
             j = 0;
             i += keylen;
         }
     }
 }


    
 private static void nxs_make_scramble(int[] scramble, byte[] key, int keylen) {
	// Note: this depends on the key and is invariant to the location
	// in the text.

	// initialize the scrambler.
	for (int i = 0; i < keylen; i++)
		scramble[i] = i;

	//bubble sort to generate the scramble index.
	for (int i = 0; i < keylen; i++) {
		for (int j = i + 1; j < keylen; j++) {
			if (key[scramble[j]] < key[scramble[i]]) {
				int tempA = scramble[j];
				scramble[j] = scramble[i];
				scramble[i] = tempA;
				j = i;
			}
		}
	}
}


 private static void nxs_crypt(byte[] source, byte[] key, byte[] result)
 {
     int originalkeylen = key.Length;
     if (key.Length > NXS_MAX_KEYLEN)
     {
         // practical max keylen
         originalkeylen = NXS_MAX_KEYLEN;
         key = key.Take(NXS_MAX_KEYLEN).ToArray();
     }

     source.CopyTo(result, 0);
     nxs_scramble(source, source.Length, key, originalkeylen, result);
     nxs_xorcode(result, source.Length, key, originalkeylen);
     nxs_xorcyclic(result, source.Length, key);
 }


 private static void nxs_scramble(byte[] source, int srclen, byte[] key, int keylen, byte[] cipher)
 {
     int[] scrambleA = new int[NXS_MAX_KEYLEN];
     // limit scrambling to practical maximum key length and message length
     if (keylen > NXS_MAX_KEYLEN) keylen = NXS_MAX_KEYLEN;
     if (keylen > srclen) keylen = srclen;
     nxs_make_scramble(scrambleA, key, keylen);

     // partially scramble message (from the start to a multiple of keylen)
     int partLen = keylen > 0 ? srclen / keylen * keylen : 0;
     nxs_partial_scramble(source, cipher, 0, scrambleA, partLen, keylen);
     // if there is a partial block left, scramble that too
     keylen = srclen - partLen;
     nxs_make_scramble(scrambleA, key, keylen);
     nxs_partial_scramble(source, cipher, partLen, scrambleA, keylen, keylen);
 }

 private static void nxs_partial_scramble(byte[] source, byte[] cipher, int offset, int[] scramble, int len, int keylen)
 {
     int i = offset;
     ushort j = 0;
     while (i - offset + j < len)
     {
         cipher[i + scramble[j]] = source[i + j];
         j++;
         if (j >= keylen)
         {
             j = 0;
             i += keylen;
         }
     }

 }

 private static void nxs_xorcode(byte[] cipher, int cipherlen, byte[] key, int keylen)
 {
     // does expansion from 5-bit to 8-bit. keylen<=256 as there are limits in nxs_scramble and nxs_xorcyclic.
     int dest_i = 0; // counter for cipher array
     int key_i = 0; // counter for key array
     var c = (byte)(cipher[0] >> 5); // seed initial condition
     while (dest_i < cipherlen)
     {
         cipher[dest_i] <<= 3; // left shift 5-bit char 3 positions to make room
         if (key_i == keylen - 1 || dest_i == cipherlen - 1) cipher[dest_i] |= c; // clear three bits on the left or fill
         else cipher[dest_i] |= (byte)(cipher[dest_i + 1] >> 5);
         cipher[dest_i] ^= key[key_i]; // XOR destination char with the corresponding char in the key
         key_i++; dest_i++;
         if (key_i == keylen)
         {
             key_i = 0;
             c = (byte)(cipher[dest_i] >> 5);
         }
     }
 }

    public static UInt32 hb_adler32(UInt32 adler, byte[] buf, int offset, int len)
    {
        uint s1 = (adler & 0xffff);
        uint s2 = ((adler >> 16) & 0xffff);
        Action<int> LOOP_DO1 = i =>
        {
            s1 += buf[i]; s2 += s1;
        };
        Action<int> LOOP_DO2 = (i) =>
        {
            LOOP_DO1(i); LOOP_DO1((i) + 1);
        };
        Action<int> LOOP_DO4 =(i) =>
        {
            LOOP_DO2(i); LOOP_DO1((i) + 2);
        };
        Action<int> LOOP_DO8 =(i)  =>
        {
            LOOP_DO1(i); LOOP_DO1((i) + 4);
        };
        Action<int> LOOP_DO16 = (i) => { LOOP_DO1(i); LOOP_DO1((i) + 8); };
        int k;

        if ((buf == null) || len <= 0)
            return s2 << 16 | s1;

        int offsetIndex = 0;

        while (len > 0)
        {
            k = len < NMAX ? len : NMAX;
            len -= k;

            while (k >= 16)
            {
                LOOP_DO16(offset + offsetIndex);
                offsetIndex += 16;
                k -= 16;
            }
            if (k > 0)
            {
                do
                {
                    s1 += buf[offset +offsetIndex++]; s2 += s1;
                } while (--k > 0);
            }

            s1 %= BASE;
            s2 %= BASE;
        }
        return s2 << 16 | s1;
    }
    }

}
