using System;
using System.Windows.Forms;

namespace LanleDor.Models.Moneygram
{
    public delegate void MoneygramExitHandler(Tuple<DateTime, double>[] statistics);

    /// <summary>
    /// Stands in for the money-transfer screen in fake mode: the tester types an amount and ends the
    /// transfer as successful (one transaction, now, of that amount) or cancelled (no statistics).
    /// The window only hides, so it can be shown again.
    /// </summary>
    public class MoneygramTestWindow : Form
    {
        public event MoneygramExitHandler ExitCallBackDelegate;

        private readonly NumericUpDown m_amount = new NumericUpDown { DecimalPlaces = 2, Maximum = 100000, Dock = DockStyle.Top };

        public MoneygramTestWindow()
        {
            Text = "Moneygram (test)";
            Button successful = new Button { Text = "Successful", Dock = DockStyle.Bottom };
            Button cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom };
            successful.Click += (sender, e) => Exit(new[] { Tuple.Create(DateTime.Now, (double)m_amount.Value) });
            cancel.Click += (sender, e) => Exit(null);
            Controls.AddRange(new Control[] { m_amount, successful, cancel });
        }

        private void Exit(Tuple<DateTime, double>[] statistics)
        {
            Hide();
            if (ExitCallBackDelegate != null)
                ExitCallBackDelegate(statistics);
        }
    }
}
