using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Authentication.Tests
{
    /// <summary>
    /// Drives the dialogs that a call opens, as a person would: a WinForms timer started before
    /// the call runs the steps in turn inside the dialog's message loop. A step returns false
    /// to be tried again on the next tick. Actions that open a modal box are posted, so that the
    /// tick returns and the next step can answer the box.
    /// </summary>
    internal class UiScript : IDisposable
    {
        private readonly Timer m_Timer = new Timer();
        private readonly Queue<Func<bool>> m_Steps;
        private readonly DateTime m_Deadline = DateTime.Now.AddSeconds(30);
        private Exception m_Error;

        public UiScript(params Func<bool>[] steps)
        {
            m_Steps = new Queue<Func<bool>>(steps);
            m_Timer.Interval = 50;
            m_Timer.Tick += OnTick;
            m_Timer.Start();
        }

        private void OnTick(object sender, EventArgs e)
        {
            m_Timer.Stop();
            try
            {
                while (m_Error == null && m_Steps.Count > 0 && m_Steps.Peek()())
                    m_Steps.Dequeue();
                if (m_Steps.Count > 0 && DateTime.Now > m_Deadline)
                    throw new TimeoutException("a dialog step did not complete; open: " + string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name)));
            }
            catch (Exception ex)
            {
                m_Error = ex;
            }
            // After a failure, every dialog is cancelled until the call returns.
            if (m_Error != null)
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    form.DialogResult = DialogResult.Cancel;
            }
            if (m_Error != null || m_Steps.Count > 0)
                m_Timer.Start();
        }

        /// <summary>
        /// Fails the test with the error of a step, or when steps were left undone.
        /// </summary>
        public void Dispose()
        {
            m_Timer.Dispose();
            if (m_Error != null)
                throw new Exception("dialog script failed", m_Error);
            if (m_Steps.Count > 0)
                throw new Exception(m_Steps.Count + " dialog steps were left undone");
        }

        public static T Open<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
        }

        /// <summary>
        /// Runs the action on the open form of that type once there is one.
        /// </summary>
        public static Func<bool> On<T>(Action<T> action) where T : Form
        {
            return () =>
            {
                T form = Open<T>();
                if (form == null)
                    return false;
                action(form);
                return true;
            };
        }

        /// <summary>
        /// Answers the open message box: its text must contain the words given.
        /// </summary>
        public static Func<bool> Answer(string text, DialogResult result)
        {
            return () =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm");
                if (box == null)
                    return false;
                string shown = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                if (!shown.Contains(text))
                    throw new Exception("message box says \"" + shown + "\", not \"" + text + "\"");
                box.DialogResult = result;
                return true;
            };
        }

        /// <summary>
        /// Clicks the button after the tick, as it may open a modal box.
        /// </summary>
        public static void Click(Button button)
        {
            button.BeginInvoke(new MethodInvoker(button.PerformClick));
        }

        /// <summary>
        /// Calls a protected event method of a control, such as OnDropDown.
        /// </summary>
        public static void Raise(Control control, string method)
        {
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(EventArgs) }, null).Invoke(control, new object[] { EventArgs.Empty });
        }
    }
}
