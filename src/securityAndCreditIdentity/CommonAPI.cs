using System;
using System.Text;
using System.Security.Cryptography;

namespace selsaro.VariousTech.securityAndCreditIdentity
{
    #region CommonAPI
    /// <summary>
    /// State and helpers shared by the library and the login server.
    /// </summary>
    public class CommonAPI
    {
        /// <summary>
        /// The login data of the process; Cryptography.CallUserData keeps a UserData here.
        /// </summary>
        public static object LoginInfo;

        /// <summary>
        /// The message service in the current language; null makes CommonFunction create it again.
        /// </summary>
        public static U8ResService u8ResService;

        /// <summary>
        /// Derives a key and an IV of the provider's largest sizes from the seed. The same seed
        /// always gives the same key, so the client and the login server each derive a session's
        /// cipher from its uuid.
        /// </summary>
        public static void GenerateKey(string seed, ref byte[] key, ref byte[] iv, SymmetricProvider provider)
        {
            byte[] hash;
            using (SHA512 sha = SHA512.Create())
            {
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(seed));
            }
            using (SymmetricAlgorithm algorithm = SymmetricCryptography.CreateAlgorithm(provider))
            {
                key = new byte[algorithm.LegalKeySizes[0].MaxSize / 8];
                iv = new byte[algorithm.BlockSize / 8];
            }
            Array.Copy(hash, 0, key, 0, key.Length);
            Array.Copy(hash, key.Length, iv, 0, iv.Length);
        }
    }
    #endregion
}
