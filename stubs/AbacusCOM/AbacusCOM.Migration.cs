// Stand-in for the COM object "AbacusCOM.AbacusCOM.1": the members the database migration (012,
// Services/AbacusCOMLib) calls late-bound. The COM object's own transforms are not in the code, so
// this stand-in defines its own plain rules (assumptions, not the real algorithms):
//   Validate(key)            unlocks this instance when key equals the key this machine accepts
//                            (environment variable ABACUSCOM_VALIDATION_KEY, default "<COM_VALIDATION_KEY>");
//                            every other call on a locked instance returns error code 1 (an Int32, as the COM does).
//   Version(x)               "23.35.10".
//   Ads2PGBin2Str(v)         the hex (upper case) of the value's bytes (text as Windows-1252, without the
//                            trailing blanks Advantage pads fixed-width fields with).
//   StrToHex(v)              the same hex of the text's Windows-1252 bytes.
//   Decode(v, bits, flag)    the stored text itself, trimmed (stored passwords are taken as plain text).
//   ReparseLawUsersHash(12)  the hex SHA-256 of the 12 values (trimmed text) joined by '|'.
//   OpenData/CloseData(path) true when the path names an existing folder / always true.
//   GetErrorDesc(n)          the text of error code n.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AbacusCOM
{
    public partial class AbacusCOM
    {
        private const int NotValidated = 1;
        private bool validated;

        public bool Validate(string key)
        {
            string accepted = System.Environment.GetEnvironmentVariable("ABACUSCOM_VALIDATION_KEY") ?? "<COM_VALIDATION_KEY>";
            validated = key == accepted;
            return validated;
        }

        public object Version(object unused)
        {
            if (!validated) return NotValidated;
            return "23.35.10";
        }

        public object Ads2PGBin2Str(object value)
        {
            if (!validated) return NotValidated;
            return Hex(value is byte[] bytes ? bytes : Win1252().GetBytes((Convert.ToString(value) ?? "").TrimEnd()));
        }

        public object StrToHex(object value)
        {
            if (!validated) return NotValidated;
            return Hex(Win1252().GetBytes((Convert.ToString(value) ?? "").TrimEnd()));
        }

        public object Decode(object value, int bits, bool flag)
        {
            if (!validated) return NotValidated;
            return (Convert.ToString(value) ?? "").Trim();
        }

        public object ReparseLawUsersHash(object kind, object pk, object op, object id, object username, object firstname,
            object lastname, object emailaddr, object active, object access, object adusername, object adsid)
        {
            if (!validated) return NotValidated;
            object[] values = { kind, pk, op, id, username, firstname, lastname, emailaddr, active, access, adusername, adsid };
            var text = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0) text.Append('|');
                text.Append(values[i] is DBNull ? "" : (Convert.ToString(values[i]) ?? "").Trim());
            }
            using (SHA256 sha = SHA256.Create())
            {
                return Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(text.ToString())));
            }
        }

        public bool OpenData(string dataPath)
        {
            return !string.IsNullOrWhiteSpace(dataPath) && Directory.Exists(dataPath);
        }

        public bool CloseData(string dataPath)
        {
            return true;
        }

        public string GetErrorDesc(int errorNum)
        {
            return errorNum == NotValidated ? "AbacusCOM is not validated: the key was refused." : "AbacusCOM error " + errorNum + ".";
        }

        private static Encoding Win1252()
        {
            return Encoding.GetEncoding(1252);
        }

        private static string Hex(byte[] bytes)
        {
            var hex = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                hex.Append(b.ToString("X2"));
            return hex.ToString();
        }
    }
}
