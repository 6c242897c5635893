/*
 * Tests the watchers that open the FrmExitProcess countdown. ConnectingLoginBO is held by clsLogin
 * and acts once the session is gone from the server; ConnectingRightServer is a static timer that
 * acts once this workstation is signed out. Ticks are invoked by hand, and private fields and
 * methods are reached through reflection, so the tests depend on those exact member names. Every
 * countdown shown is read and disposed at once through TakeCountdown.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using SelsaRo.U8.Framework.Login.UI;
using SelsaRo.U8.Framework.LoginContext;
using UFIDA.U8.Framework.Login.BO.ConnectionHealth;

namespace Authentication.Tests
{
    /// <summary>
    /// The timers that watch a login, and the countdown that ends the process. Ticks are driven
    /// directly; no countdown is let reach zero, as that ends the process.
    /// </summary>
    public class ConnectionHealthTests
    {
        /// <summary>
        /// Reads a private instance or static field by name; owner is null for a static field. If
        /// the name is wrong, GetField returns null and the call throws NullReferenceException.
        /// </summary>
        private static object Field(object owner, Type type, string name)
        {
            return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(owner);
        }

        /// <summary>
        /// The text of each label of the countdown that is shown, the countdown stopped and closed.
        /// </summary>
        private static string[] TakeCountdown()
        {
            // Open returns null when no such form is open, so the NotNull check fails when no
            // countdown was shown.
            FrmExitProcess form = UiScript.Open<FrmExitProcess>();
            Assert.NotNull(form);
            Control panel = form.Controls["panel1"];
            string[] shown = new string[3];
            // Only visible labels are recorded, so a null slot shows which message the form's type
            // hid. Slot 0 is the session-ended text, slot 1 the signed-out text, and slot 2 the
            // seconds left.
            if (panel.Controls["lblDes"].Visible)
                shown[0] = panel.Controls["lblDes"].Text;
            if (panel.Controls["lblDesEx"].Visible)
                shown[1] = panel.Controls["lblDesEx"].Text;
            shown[2] = panel.Controls["lblSecond"].Text;
            // Disposed here so that no countdown keeps running into later tests.
            form.Dispose();
            return shown;
        }

        [Fact]
        public void FrmExitProcess_ShowsItsTypeAndCountsDown()
        {
            // Thirty seconds with type 0, which shows only lblDes.
            FrmExitProcess ended = new FrmExitProcess(30, 0, "en-US");
            ended.Show();
            // refreshRemainTime is the countdown's tick handler. Calling it twice takes 30 down to
            // 28 without waiting on the timer.
            MethodInfo tick = typeof(FrmExitProcess).GetMethod("refreshRemainTime", BindingFlags.NonPublic | BindingFlags.Instance);
            tick.Invoke(ended, new object[] { null, EventArgs.Empty });
            tick.Invoke(ended, new object[] { null, EventArgs.Empty });
            Assert.Equal(new[] { "The login server has ended this session. The program closes in 30 seconds.", null, "28 seconds left" }, TakeCountdown());

            // Type 1 in zh-CN shows only lblDesEx. With no tick, the seconds label still shows the
            // full 12.
            new FrmExitProcess(12, 1, "zh-CN").Show();
            Assert.Equal(new[] { null, "本工作站已被其他工作站注销，程序将在12秒后退出。", "剩余12秒" }, TakeCountdown());
            // Set back to en-US so that later English assertions on this thread are not affected
            // by the zh-CN form.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
        }

        [Fact]
        public void ConnectingLoginBO_CountsDownOnceTheSessionIsGone()
        {
            clsLogin login = SessionTests.SignIn("demo", "demo", "001", "WS-1");
            ConnectingLoginBO watcher = (ConnectingLoginBO)Field(login, typeof(clsLogin), "PeriodConnecting");
            // While the session still exists on the server, a tick opens no countdown.
            watcher.OnTick(null, EventArgs.Empty);
            Assert.Null(UiScript.Open<FrmExitProcess>());

            // Clearing the session from the server's cache makes the next tick find it gone.
            login.ClearAppServerCache(login.GetLoginInfo().uuid);
            watcher.OnTick(null, EventArgs.Empty);

            string[] shown = TakeCountdown();
            Assert.Equal("The login server has ended this session. The program closes in 30 seconds.", shown[0]);
            // Once the watcher has opened the countdown, its timer is disabled, so no further tick
            // opens a second one.
            Assert.False(((Timer)Field(watcher, typeof(ConnectingLoginBO), "m_Timer")).Enabled);
            login.ShutDown();
        }

        [Fact]
        public void ConnectingRightServer_CountsDownOnceTheWorkstationIsKickedOut()
        {
            clsLogin login = SessionTests.SignIn("demo", "demo", "001", "WS-1");
            try
            {
                // SubLogin starts both timers.
                ProductContext context = login.SubLogin("GL");
                Timer watcher = (Timer)Field(Field(login, typeof(clsLogin), "PeriodConnecting"), typeof(ConnectingLoginBO), "m_Timer");
                Timer right = (Timer)Field(null, typeof(ConnectingRightServer), "m_Timer");
                Assert.True(watcher.Enabled && right.Enabled);
                // GetProcessVariate stops both timers, and SetProcessVariate with the returned
                // state starts them again.
                ProcessVariateHead suspended = login.GetProcessVariate();
                Assert.False(watcher.Enabled || right.Enabled);
                login.SetProcessVariate(suspended);
                Assert.True(watcher.Enabled && right.Enabled);

                ConnectingRightServer.OnTick(null, EventArgs.Empty);
                Assert.Null(UiScript.Open<FrmExitProcess>());

                // Signs this workstation's own GL task out, as another workstation would.
                login.KickOutWorkStation(context.calledContext.TaskID, "GL", login.GetLoginInfo().uuid, "WS-1");
                ConnectingRightServer.OnTick(null, EventArgs.Empty);

                string[] shown = TakeCountdown();
                Assert.Equal("This workstation was signed out by another one. The program closes in 30 seconds.", shown[1]);
                // The static timer stops after it has opened the countdown.
                Assert.False(right.Enabled);
            }
            finally
            {
                login.ShutDown();
            }
        }
    }
}
