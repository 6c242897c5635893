using System;

namespace UFIDA.U8.Framework.LoginPlugInterface
{
    #region ICertCAIdentityClient
    /// <summary>
    /// The client of a certificate device: it signs with the certificate of a user, opened by
    /// the user's PIN.
    /// </summary>
    public interface ICertCAIdentityClient
    {
        SignDataResult GetSignedData(string userId, string pin, string extraInfo, ref SignedDataContext signedData);
    }

    [Serializable]
    public class SignedDataContext
    {
        /// <summary>
        /// The signature, as Base64 text.
        /// </summary>
        public string SignData;
    }

    public enum SignDataResult
    {
        Success,
        CAUserNotExist,
        CAUserPINWrong,
        WrongPin,
        CAUserPINNull,
        CacheFileNotExist,
        Error
    }
    #endregion
}
