/*
 * Every call builds a new algorithm object through CreateAlgorithm, runs a single final-block
 * transform over the whole input in memory with the caller-set Key and IV, and disposes of the
 * algorithm. Nothing but the provider, key and IV is kept between calls. Stream input is read to
 * its end first, and the result is a new MemoryStream at position zero. CommonAPI.GenerateKey
 * sizes its keys through CreateAlgorithm, so both agree on which algorithm a provider means.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace selsaro.VariousTech.securityAndCreditIdentity
{
    public enum SymmetricProvider
    {
        TripleDES,
        RijndaelManaged
    }

    #region SymmetricCryptography
    /// <summary>
    /// A symmetric cipher with a fixed key and IV. Strings travel as Base64 text of their UTF-8
    /// bytes; byte arrays and streams are encrypted as they are.
    /// </summary>
    [Serializable]
    public class SymmetricCryptography
    {
        private SymmetricProvider m_Provider;

        public SymmetricCryptography(SymmetricProvider provider)
        {
            m_Provider = provider;
        }

        public byte[] Key { get; set; }

        public byte[] IV { get; set; }

        /// <summary>
        /// A new algorithm object of the provider; the caller sets key and IV.
        /// </summary>
        internal static SymmetricAlgorithm CreateAlgorithm(SymmetricProvider provider)
        {
            if (provider == SymmetricProvider.TripleDES)
            {
                return TripleDES.Create();
            }
            return new RijndaelManaged();
        }

        private byte[] Transform(byte[] value, bool encrypt)
        {
            using (SymmetricAlgorithm algorithm = CreateAlgorithm(m_Provider))
            {
                // Key and IV must be set beforehand, with lengths the provider accepts, or
                // creating the transform throws. GenerateKey sizes them from the provider:
                // TripleDES gets a 24-byte key (a 192-bit maximum) and an 8-byte IV, and Rijndael
                // gets 32 and 16 bytes.
                ICryptoTransform transform = encrypt ? algorithm.CreateEncryptor(Key, IV) : algorithm.CreateDecryptor(Key, IV);
                using (transform)
                {
                    return transform.TransformFinalBlock(value, 0, value.Length);
                }
            }
        }

        public string EncryptString(string Value)
        {
            return Convert.ToBase64String(Transform(Encoding.UTF8.GetBytes(Value), true));
        }

        public string DecryptString(string Value)
        {
            return Encoding.UTF8.GetString(Transform(Convert.FromBase64String(Value), false));
        }

        public byte[] EncryptString(byte[] Value)
        {
            return Transform(Value, true);
        }

        public byte[] DecryptString(byte[] Value)
        {
            return Transform(Value, false);
        }

        public Stream EncryptString(Stream Value)
        {
            return new MemoryStream(Transform(ReadAll(Value), true));
        }

        public Stream DecryptString(Stream Value)
        {
            return new MemoryStream(Transform(ReadAll(Value), false));
        }

        private static byte[] ReadAll(Stream Value)
        {
            MemoryStream ms = new MemoryStream();
            // The copy starts at the stream's current position, and the input stream is neither
            // rewound nor closed.
            Value.CopyTo(ms);
            return ms.ToArray();
        }
    }
    #endregion
}
