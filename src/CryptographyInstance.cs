/*
 * Builds a per-instance symmetric cipher from a user token and exposes decrypt and stream encrypt
 * calls on it. The constructor validates the token, asks the credit identity service for key
 * material and sets up a RijndaelManaged provider. Any failure on that path throws out of the
 * constructor, so no instance is returned.
 */
using System;
using selsaro.VariousTech.securityAndCreditIdentity;
using SelsaRo.U8.Framework.LoginContext;
using System.IO;

namespace SelsaRo.U8.Framework.Login.UI
{
    public class CryptographyInstance
    {
        #region Constructor
        /// <summary>
        /// The token is stored before validation, and ValidateToken throws on a bad or expired
        /// token.
        /// </summary>
        public CryptographyInstance(string UserToken)
        {
            m_UserToken = UserToken;
            ValidateToken(m_UserToken);
        }
        #endregion

        #region Private Properties
        private string m_UserToken;

        private SymmetricCryptography symm;
        #endregion

        #region Public Functions
        public byte[] DecryptString(byte[] Value)
        {
            if (symm == null)
            {
                return null;
            } return symm.DecryptString(Value);
        }

        public Stream EncryptString(Stream Value)
        {
            if (symm == null)
            {
                return null;
            } return symm.EncryptString(Value);
        }

        public Stream DecryptString(Stream Value)
        {
            if (symm == null)
            {
                return null;
            } return symm.DecryptString(Value);
        }

        #endregion

        #region Private Functions
        private void ValidateToken(string userToken)
        {
            TokenValidator validator = new TokenValidator();
            // An empty or null uuid means the token was rejected; FailureReason carries the
            // validator's explanation.
            string uuid = validator.ValidateRegistration(userToken);
            if (uuid == null || uuid.Length == 0)
            {
                throw new Exception("usertoken is not valid, reason is:" + validator.FailureReason);
            }
            string key = string.Empty;
            string iv = string.Empty;

            bool result;

            SelsaRo.U8.Framework.LoginContext.UserData data = new SelsaRo.U8.Framework.LoginContext.UserData();
            data.uuid = uuid;
            selsaro.VariousTech.securityAndCreditIdentity.CommonParameters paras = new selsaro.VariousTech.securityAndCreditIdentity.CommonParameters();

            // The "getsymmprovider" dispatch fills paras by ref: Para2 is the success flag, Para1
            // the Base64 key and Para3 the Base64 IV.
            CommonFunction.CallCreditIdentity().BFDispatch("getsymmprovider", data, ref paras);

            result = paras.Para2;
            // A false flag is reported as expiry even though the token already passed validation
            // above.
            if (!result)
            {
                throw new Exception("usertoken is not valid, reason is:Expired");
            }
            else
            {
                key = paras.Para1;
                // Para3 is turned into a string with ToString before decoding, so it must render
                // as valid Base64.
                iv = paras.Para3.ToString();
                symm = new SymmetricCryptography(SymmetricProvider.RijndaelManaged);
                // Convert.FromBase64String throws FormatException on malformed text, which also
                // leaves the constructor failing.
                symm.Key = Convert.FromBase64String(key);
                symm.IV = Convert.FromBase64String(iv);
            }
        }
        #endregion
    }
}
