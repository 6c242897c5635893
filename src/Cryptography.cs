/*
 * Static encrypt and decrypt wrappers for strings, byte arrays and streams, all forwarding to one
 * shared SymmetricCryptography held in a static field, plus access to shared login data. None of
 * the wrappers builds a cipher itself, so symm must be assigned before they do any work.
 */
using System.IO;
using selsaro.VariousTech.securityAndCreditIdentity;
using System.Windows.Forms;

namespace SelsaRo.U8.Framework.Login.UI
{
    #region Cryptography
    public class Cryptography
    {
        /// <summary>
        /// Shared by every static wrapper below; while it is null each wrapper returns null instead
        /// of throwing, so callers must check the result.
        /// </summary>
        public static SymmetricCryptography symm;

        public static string m_userToken;
        public static string m_DataSource;

        public static string EncryptString(string Value)
        {
            if (symm == null)
            {
                return null;
            } return symm.EncryptString(Value);
        }

        public static byte[] EncryptString(byte[] Value)
        {
            if (symm == null)
            {
                return null;
            } return symm.EncryptString(Value);
        }

        public static Stream EncryptString(Stream Value)
        {
            if (symm == null)
            {
                return null;
            } return symm.EncryptString(Value);
        }

        public static string DecryptString(string Value)
        {
            if (symm == null)
            {
                return null;
            } return symm.DecryptString(Value);
        }

        public static Stream DecryptString(Stream Value)
        {
            if (symm == null)
            {
                return null;
            } return symm.DecryptString(Value);
        }

        public static byte[] DecryptString(byte[] Value)
        {
            if (symm == null)
            {
                return null;
            } return symm.DecryptString(Value);
        }

        #region LoginInfo
        /// <summary>
        /// A separate object from CommonAPI.LoginInfo; CallUserData reads and fills that one, not
        /// this field.
        /// </summary>
        public static SelsaRo.U8.Framework.LoginContext.UserData LoginInfo = new SelsaRo.U8.Framework.LoginContext.UserData();

        /// <summary>
        /// Creates CommonAPI.LoginInfo on first use so later calls share one instance.
        /// </summary>
        internal static SelsaRo.U8.Framework.LoginContext.UserData CallUserData()
        {
            if (selsaro.VariousTech.securityAndCreditIdentity.CommonAPI.LoginInfo == null)
            {
                selsaro.VariousTech.securityAndCreditIdentity.CommonAPI.LoginInfo = new SelsaRo.U8.Framework.LoginContext.UserData();
            }
            // Throws InvalidCastException if CommonAPI.LoginInfo already holds an object of
            // another type.
            return (SelsaRo.U8.Framework.LoginContext.UserData)selsaro.VariousTech.securityAndCreditIdentity.CommonAPI.LoginInfo;
        }
        #endregion

    }
    #endregion
}
