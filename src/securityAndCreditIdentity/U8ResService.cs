using System;
using System.Globalization;
using System.Resources;
using System.Threading;

namespace selsaro.VariousTech.securityAndCreditIdentity
{
    #region U8ResService
    /// <summary>
    /// The library's messages, one set per installed culture (Resources/Messages*.resx). An
    /// instance speaks the UI culture of the thread that made it.
    /// </summary>
    public class U8ResService
    {
        private static readonly ResourceManager m_Resources = new ResourceManager("Authentication.Resources.Messages", typeof(U8ResService).Assembly);

        private string m_Culture;

        public U8ResService()
        {
            m_Culture = Thread.CurrentThread.CurrentUICulture.Name;
        }

        public string GetResString(string id)
        {
            return GetResString(id, m_Culture);
        }

        public string GetResFormatString(string id, object[] args)
        {
            return GetResFormatString(id, args, m_Culture);
        }

        /// <summary>
        /// An id without a message gives the id itself.
        /// </summary>
        public static string GetResString(string id, string culture)
        {
            CultureInfo info = string.IsNullOrEmpty(culture) ? Thread.CurrentThread.CurrentUICulture : new CultureInfo(culture);
            string text = m_Resources.GetString(id, info);
            return text == null ? id : text;
        }

        public static string GetResFormatString(string id, object[] args, string culture)
        {
            return string.Format(GetResString(id, culture), args);
        }

        public static string GetResStringEx(string id)
        {
            return GetResString(id, null);
        }

        /// <summary>
        /// The culture of the process's message service, empty while there is none.
        /// </summary>
        public static string GetLocaleID()
        {
            return CommonAPI.u8ResService == null ? string.Empty : CommonAPI.u8ResService.m_Culture;
        }
    }
    #endregion
}
