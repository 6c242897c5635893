using System;

namespace selsaro.VariousTech.securityAndCreditIdentity
{
    #region CommonParameters
    /// <summary>
    /// The in and out values of a login server call; each call says what it reads and fills.
    /// </summary>
    [Serializable]
    public class CommonParameters
    {
        public string Para1;
        public bool Para2;
        public object Para3;
    }
    #endregion

    #region CryptographEventArgs
    /// <summary>
    /// Asks the owner of the session cipher to encrypt SrcValue into DesValue, and to give the
    /// session's uuid.
    /// </summary>
    public class CryptographEventArgs : EventArgs
    {
        public string SrcValue;
        public string DesValue;
        public string uuid;
    }
    #endregion

    #region CustomError
    /// <summary>
    /// An error the login server reports, with the resource id of its message.
    /// </summary>
    [Serializable]
    public class CustomError : Exception
    {
        public CustomError(string message) : base(message)
        {
            ResourceID = string.Empty;
            ResourceArg = string.Empty;
        }

        public CustomError(string message, string resourceId) : base(message)
        {
            ResourceID = resourceId;
            ResourceArg = string.Empty;
        }

        public string ResourceID;
        public string ResourceArg;
    }
    #endregion
}
