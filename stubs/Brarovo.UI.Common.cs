// Stand-in for Brarovo.UI.Common (with .Helpers and .BackgroundTask): the period control, the
// panel's plugin link, message boxes and the worker state, built on plain WinForms.
namespace Brarovo.UI.Common
{
    using System;
    using System.Windows.Forms;

    using Brarovo.Data;

    public enum DatePeriod
    {
        CurrentDay
    }

    public interface IPluginControl
    {
        IPlugin Plugin { get; set; }
    }

    public class BrarovoDateEdit : DateTimePicker
    {
        public static Boolean SubscribeOnCafeSetupChanged { get; set; }
    }

    /// <summary>
    /// "Период с [дата] по [дата]" in one row, or in one column when VerticalLayout is set.
    /// </summary>
    public class PeriodControl : FlowLayoutPanel
    {
        private readonly Label periodLabel = new Label { Text = "Период с", AutoSize = true, Anchor = AnchorStyles.Left };
        private readonly BrarovoDateEdit dateFrom = new BrarovoDateEdit { Format = DateTimePickerFormat.Short, Width = 100 };
        private readonly BrarovoDateEdit dateTo = new BrarovoDateEdit { Format = DateTimePickerFormat.Short, Width = 100 };

        public PeriodControl()
        {
            WrapContents = false;
            Controls.AddRange(new Control[] { periodLabel, dateFrom, new Label { Text = "по", AutoSize = true, Anchor = AnchorStyles.Left }, dateTo });
        }

        public Boolean CurrentPeriodOnly { get; set; }
        public Boolean CustomPeriodsVisible { get; set; }
        public Boolean ShowCurrentPeriod { get; set; }
        public Boolean ShowTime { get; set; }

        public Boolean PeriodLabelVisible
        {
            get { return periodLabel.Visible; }
            set { periodLabel.Visible = value; }
        }

        public Boolean VerticalLayout
        {
            get { return FlowDirection == FlowDirection.TopDown; }
            set { FlowDirection = value ? FlowDirection.TopDown : FlowDirection.LeftToRight; }
        }

        public DateTime DateFrom
        {
            get { return dateFrom.Value.Date; }
            set { dateFrom.Value = value; }
        }

        public DateTime DateTo
        {
            get { return dateTo.Value.Date; }
            set { dateTo.Value = value; }
        }

        public Boolean DateFromEnabled
        {
            get { return dateFrom.Enabled; }
            set { dateFrom.Enabled = value; }
        }

        public Boolean DateToEnabled
        {
            get { return dateTo.Enabled; }
            set { dateTo.Enabled = value; }
        }

        public DateTime DateFromMinValue
        {
            get { return dateFrom.MinDate; }
            set { dateFrom.MinDate = value; }
        }

        public DateTime DateFromMaxValue
        {
            get { return dateFrom.MaxDate; }
            set { dateFrom.MaxDate = value; }
        }

        public DateTime DateToMinValue
        {
            get { return dateTo.MinDate; }
            set { dateTo.MinDate = value; }
        }

        public DateTime DateToMaxValue
        {
            get { return dateTo.MaxDate; }
            set { dateTo.MaxDate = value; }
        }

        public void SetPeriod(DatePeriod period)
        {
            DateFrom = DateTo = DateTime.Today;
        }
    }
}

namespace Brarovo.UI.Common.Helpers
{
    using System;
    using System.Windows.Forms;

    public static class GuiUtil
    {
        public static void ShowErrorMessage(Control owner, String message, String caption)
        {
            Show(owner, message, caption, MessageBoxIcon.Error);
        }

        public static void ShowInfoMessage(Control owner, String message)
        {
            Show(owner, message, String.Empty, MessageBoxIcon.Information);
        }

        private static void Show(Control owner, String message, String caption, MessageBoxIcon icon)
        {
            owner.BeginInvoke((MethodInvoker)(() => MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, icon)));
        }
    }
}

namespace Brarovo.UI.Common.BackgroundTask
{
    using System;

    public interface IWorkerState
    {
        Boolean CancellationPending { get; }
    }
}
