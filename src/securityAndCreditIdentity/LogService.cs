using System;
using System.IO;

namespace selsaro.VariousTech.securityAndCreditIdentity
{
    #region LogService
    /// <summary>
    /// Appends one line per message to the login log in the user's temporary folder. A log that
    /// cannot be written never stops a sign-in.
    /// </summary>
    public class LogService
    {
        private static readonly object m_Lock = new object();

        public static readonly string LogFile = Path.Combine(Path.GetTempPath(), "selsaroLogin.log");

        public static void WriteInfo(string message)
        {
            Write("INFO", message);
        }

        public static void WriteWarn(string message)
        {
            Write("WARN", message);
        }

        public static void WriteError(string message)
        {
            Write("ERROR", message);
        }

        private static void Write(string level, string message)
        {
            try
            {
                lock (m_Lock)
                {
                    File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
    #endregion

    #region CustomMsgBox
    /// <summary>
    /// The library's message box. The culture is that of the message, which the caller has
    /// already looked up.
    /// </summary>
    public class CustomMsgBox
    {
        public static System.Windows.Forms.DialogResult ShowMsg(string message)
        {
            return ShowMsg(message, null);
        }

        public static System.Windows.Forms.DialogResult ShowMsg(string message, string culture)
        {
            return ShowMsg(message, culture, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        public static System.Windows.Forms.DialogResult ShowMsg(string message, string culture, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon)
        {
            return System.Windows.Forms.MessageBox.Show(message, string.Empty, buttons, icon);
        }
    }
    #endregion
}
