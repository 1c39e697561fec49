using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace mibeno.Tests
{
    /// <summary>
    /// Answers the program's modal dialogs and message boxes from the test's own thread: each new
    /// one is recorded (title and message) and handed to the answer given, which returns true once
    /// it has dealt with the dialog.
    /// </summary>
    sealed class Dialogs : IDisposable
    {
        public readonly List<string> Seen = new List<string>();
        readonly Timer timer = new Timer();
        readonly Func<Form, bool> answer;
        readonly List<Form> done = new List<Form>();
        readonly List<Form> seen = new List<Form>();
        bool busy;

        public Dialogs(Func<Form, bool> answer)
        {
            this.answer = answer;
            timer.Interval = 100;
            timer.Tick += delegate { Check(); };
            timer.Start();
        }

        public static string Message(Form form)
        {
            FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return text == null ? form.Text : (string)text.GetValue(form);
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>Answers a message box or dialog with OK.</summary>
        public static bool Ok(Form form)
        {
            form.DialogResult = DialogResult.OK;
            return true;
        }

        void Check()
        {
            foreach (Form form in new List<Form>(EnumerateForms()))
            {
                // A dialog that another one blocks is answered once that one has gone.
                if (!busy && form.Modal && form.Visible && form.Enabled && !done.Contains(form))
                {
                    if (!seen.Contains(form))
                    {
                        seen.Add(form);
                        Seen.Add(Message(form));
                    }
                    // Answered from the message loop, not from the tick, so that the timer
                    // goes on ticking while the answer opens another dialog.
                    busy = true;
                    form.BeginInvoke((MethodInvoker)delegate
                    {
                        busy = false;
                        if (answer(form))
                        {
                            done.Add(form);
                        }
                    });
                    return;
                }
            }
        }

        static IEnumerable<Form> EnumerateForms()
        {
            foreach (Form form in Application.OpenForms)
            {
                yield return form;
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
