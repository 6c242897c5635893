using System;
using System.Windows.Forms;
using selsaro.VariousTech.securityAndCreditIdentity;
using SelsaRo.U8.Framework.LoginContext;
using SelsaRo.U8.Framework.Login.UI;

namespace UFIDA.U8.Framework.Login.BO.ConnectionHealth
{
    #region ConnectingLoginBO
    /// <summary>
    /// Asks the login server on each tick whether it still holds the login's session. When it
    /// no longer does (signed out elsewhere, its cache cleared), the process counts down to its
    /// end in FrmExitProcess.
    /// </summary>
    public class ConnectingLoginBO
    {
        private UserData m_UserData;
        private Timer m_Timer;

        public ConnectingLoginBO(UserData userData)
        {
            m_UserData = userData;
        }

        /// <summary>
        /// The tick interval in milliseconds (setting ConnectInterval).
        /// </summary>
        internal static int Interval()
        {
            return int.Parse(U8SystemInfo.Setting("ConnectInterval"));
        }

        /// <summary>
        /// The seconds FrmExitProcess counts down (setting ExitSeconds).
        /// </summary>
        internal static int ExitSeconds()
        {
            return int.Parse(U8SystemInfo.Setting("ExitSeconds"));
        }

        public void StartTimer()
        {
            if (m_Timer == null)
            {
                m_Timer = new Timer();
                m_Timer.Interval = Interval();
                m_Timer.Tick += new EventHandler(this.OnTick);
            }
            m_Timer.Start();
        }

        public void StopTimer()
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
            }
        }

        internal void OnTick(object sender, EventArgs e)
        {
            CommonParameters oParam = new CommonParameters();
            try
            {
                UserData userInfo = new UserData();
                userInfo.uuid = m_UserData.uuid;
                CommonFunction.CallCreditIdentity().BFDispatch("getkeymanagestate", userInfo, ref oParam);
            }
            catch (Exception ex)
            {
                // An unreachable server is asked again on the next tick.
                LogService.WriteError(ex.StackTrace + "\n" + ex.Message);
                return;
            }
            if (!oParam.Para2)
            {
                StopTimer();
                new FrmExitProcess(ExitSeconds(), 0, m_UserData.LanguageID).Show();
            }
        }
    }
    #endregion
}
