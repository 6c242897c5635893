using System;
using System.Windows.Forms;
using selsaro.VariousTech.securityAndCreditIdentity;
using SelsaRo.U8.Framework.LoginContext;
using SelsaRo.U8.Framework.Login.UI;

namespace UFIDA.U8.Framework.Login.BO.ConnectionHealth
{
    #region ConnectingRightServer
    /// <summary>
    /// Tells the login server on each tick that this workstation's sub-system tasks are still in
    /// use. When the server answers that the workstation was kicked out, the process counts down
    /// to its end in FrmExitProcess. There is one timer for the process, for the login that
    /// started it last.
    /// </summary>
    public class ConnectingRightServer
    {
        private static Timer m_Timer;
        private static UserData m_TimerUserData;

        private UserData m_UserData;

        public ConnectingRightServer(UserData userData)
        {
            m_UserData = userData;
        }

        public void StartTimer()
        {
            m_TimerUserData = m_UserData;
            if (m_Timer == null)
            {
                m_Timer = new Timer();
                m_Timer.Interval = ConnectingLoginBO.Interval();
                m_Timer.Tick += new EventHandler(OnTick);
            }
            m_Timer.Start();
        }

        public void StopTimer()
        {
            StaticStopTimer();
        }

        public static void StaticStopTimer()
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
            }
        }

        internal static void OnTick(object sender, EventArgs e)
        {
            CommonParameters oParam = new CommonParameters();
            try
            {
                UserData userInfo = new UserData();
                userInfo.uuid = m_TimerUserData.uuid;
                userInfo.WorkStationSerial = m_TimerUserData.WorkStationSerial;
                CommonFunction.CallCreditIdentity().BFDispatch("refreshworkstationtasks", userInfo, ref oParam);
            }
            catch (Exception ex)
            {
                LogService.WriteError(ex.StackTrace + "\n" + ex.Message);
                return;
            }
            // Para2 says that the workstation was kicked out.
            if (oParam.Para2)
            {
                StaticStopTimer();
                new FrmExitProcess(ConnectingLoginBO.ExitSeconds(), 1, m_TimerUserData.LanguageID).Show();
            }
        }
    }
    #endregion
}
