/*
 * Validates a registration string of the form A:B and, on success, extracts a three-character
 * prefix, an optional one-character module code and a license count. Check normalizes both halves
 * with CleanCode, requires the first half to be at least 28 characters and to start with '3', and
 * compares 14 of its characters with Encode of the first half's tail plus the second half. Encode
 * hashes its input with MD5 and repacks the hex digits into characters chosen from CodeArr.
 */
using System;
using Microsoft.Win32;
using System.Text;
using System.Security.Cryptography;
using System.Linq;

namespace GoBD_Importer
{
    class SWReg
    {

        /// <summary>
        /// All out values are reset first, so a false result always leaves them empty or zero.
        /// </summary>
        public static bool Check( string regstr, out string prefix, out string mods, out int liccnt )
        {
            prefix = "";
            mods = "";
            liccnt = 0;

            if (regstr == null)
                return false;

            // Only the first colon splits; any further colons stay in the second half and are then
            // removed by CleanCode.
            string[] parts = regstr.Split(new char[] { ':' }, 2);

            if (parts.Length < 2)
                return false;

            string a = CleanCode(parts[0]);
            string b = CleanCode(parts[1]);

            if (a.Length < 28)
                return false;

            // Characters from index 25 on form the suffix; the length check guarantees at least 3,
            // which the prefix needs.
            string suffix = a.Substring(25);

            if (a[0] != '3')
                return false;

            if (a.Substring(4, 14) != Encode(suffix + ":" + b))
                return false;

            prefix = suffix.Substring(0, 3);
            if (suffix.Length > 3)
            {
                mods = suffix.Substring(3, 1);
            }
            else
            {
                mods = "";
            }

            liccnt = 0;
            if (suffix.Length > 4)
            {
                // A non-numeric count leaves liccnt at 0 because TryParse sets it to 0 on failure.
                int.TryParse(suffix.Substring(4), out liccnt);
            }

            return true;
        }



        /// <summary>
        /// Uppercases and keeps only A-Z and 0-9, so "ab-12 c" becomes "AB12C".
        /// </summary>
        static string CleanCode(string code)
        {
            string ret = "";
            code = code.ToUpper();
            for (int i = 0; i < code.Length; i++)
            {
                char c = code[i];
                if ((c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'))
                {
                    ret += c.ToString();
                }
            }

            return ret;
        }

        static string[] CodeArr = new string[] { "P", "4", "0", "1", "S", "T", "W", "9", "F", "N", "E", "Q", "Z", "C", "R", "L", "D", "J", "2", "G", "8", "X", "6", "A", "7", "Y", "H", "K", "3", "U", "5", "V", "B", "M", "O", "I" };

        static string Encode(string regstr)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            string key = "LICENSE_KEY_PLACEHOLDER";
            string dec = "SALT1_PLACEHOLDER" + key + "SALT2_PLACEHOLDER" + regstr;
            string keya;

            byte[] hashbytes = System.Text.Encoding.ASCII.GetBytes(dec.ToCharArray());
            byte[] x = md5.ComputeHash(hashbytes);
            StringBuilder s = new StringBuilder();
            foreach (byte b in x)
                s.Append(b.ToString("x2").ToLower());

            hashbytes = null;
            dec = null;

            keya = s.ToString();
            keya = keya.ToLower();

            // Each hex digit adds 4 bits to k at offset bits ('a' counts as 10, '7' as 7) until at
            // least 5 bits are held; k modulo 32 then picks a character, bits drops by 5 and k
            // shifts right by 4. First pass: digits d0 and d1 give k = d0 + d1*16 and bits 8, then
            // bits becomes 3.
            int bits = 0;
            int k = 0;
            string s2 = "";
            while (keya != "")
            {
                char c;
                int h;
                while (bits < 5 && keya != "")
                {
                    c = keya[0];
                    h = c;
                    if (c >= 'a')
                        h -= 87;
                    else
                        h -= 48;
                    k += (int) (h << bits);
                    bits += 4;
                    keya = keya.Substring(1);
                }
                s2 += CodeArr[k % 32];
                bits -= 5;
                k >>= 4;
            }
            // Only the first 14 generated characters are used, matching the 14 characters that
            // Check compares.
            s2 = s2.Substring(0, 14);
            return s2;
        }


    }
}
