using System;
using System.Text;
using System.Security.Cryptography;

namespace selsaro.VariousTech.securityAndCreditIdentity
{
    #region SecurityPolicy
    public class SecurityPolicy
    {
        /// <summary>
        /// The strength in bits of a password: its length times log2 of the number of characters
        /// in the classes it draws on (lower case 26, upper case 26, digits 10, others 33).
        /// </summary>
        public static int checkEffectiveBitSize(string pwd)
        {
            bool lower = false, upper = false, digit = false, other = false;
            foreach (char c in pwd)
            {
                if (c >= 'a' && c <= 'z')
                    lower = true;
                else if (c >= 'A' && c <= 'Z')
                    upper = true;
                else if (c >= '0' && c <= '9')
                    digit = true;
                else
                    other = true;
            }
            int pool = (lower ? 26 : 0) + (upper ? 26 : 0) + (digit ? 10 : 0) + (other ? 33 : 0);
            if (pool == 0)
                return 0;
            return (int)(pwd.Length * Math.Log(pool, 2));
        }

        /// <summary>
        /// The one-way form in which the login server keeps a password: Base64 of its SHA-256.
        /// </summary>
        public string EnPassWord(string pwd)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(pwd)));
            }
        }
    }
    #endregion
}
