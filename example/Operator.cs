// The operator at the station: while an operation shows a dialog, types the given answers into
// its empty input boxes (in order) and presses its accept button.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Host
{
    public sealed class Operator : IDisposable
    {
        readonly Queue<string> mAnswers;
        readonly Timer mTimer;

        public Operator(IEnumerable<string> answers)
        {
            mAnswers = new Queue<string>(answers);
            mTimer = new Timer { Interval = 300 };
            mTimer.Tick += (s, e) => Answer();
            mTimer.Start();
        }

        /// <summary>The messages of the dialogs answered, in order.</summary>
        public List<string> Seen { get; } = new List<string>();

        void Answer()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!form.Visible || !form.Modal) continue;
                Seen.Add(form.Text);
                foreach (TextBox box in form.Controls.OfType<TextBox>().Where(b => b.Text.Length == 0 && !b.ReadOnly))
                    if (mAnswers.Count > 0) box.Text = mAnswers.Dequeue();
                var accept = form.AcceptButton as Button
                    ?? form.Controls.OfType<Button>().FirstOrDefault(b => b.DialogResult == DialogResult.OK || b.DialogResult == DialogResult.Yes);
                if (accept != null) accept.PerformClick();
                else form.DialogResult = DialogResult.OK;
                return;
            }
        }

        public void Dispose()
        {
            mTimer.Stop();
            mTimer.Dispose();
        }
    }
}
