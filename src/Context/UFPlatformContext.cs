using SelsaRo.U8.Framework.LoginContext;

namespace UFIDA.U8.Framework.Lib.Context
{
    #region UFPlatformContext
    /// <summary>
    /// The sign-in of the process, for the rest of the platform: the token of the current login
    /// and its user data.
    /// </summary>
    public class UFPlatformContext
    {
        private static readonly UFPlatformContext m_Current = new UFPlatformContext();

        public static UFPlatformContext Current
        {
            get
            {
                return m_Current;
            }
        }

        public string Token { get; set; }

        public static UserData CurrentUserData { get; set; }
    }
    #endregion
}
