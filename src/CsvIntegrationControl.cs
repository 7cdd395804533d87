/*
 * Lets a user choose a period and whether to ignore unclosed cash sessions, then runs a one-off
 * export on a thread-pool thread. The plugin raises start and stop events, which the panel moves
 * onto the UI thread with BeginInvoke to show or hide the progress label, the marquee bar and the
 * cancel button. One settings object is shared with the plugin; its manual flag outlives the run,
 * so the stop handler can show a success message only after a manual run the plugin did not mark
 * as corrupted. Plugin must be assigned before either button is clicked.
 */
namespace Brarovo.Integration.CSV
{
    using System;
    using System.Threading;
    using System.Windows.Forms;

    using Brarovo.Data;
    using Brarovo.UI.Common;
    using Brarovo.UI.Common.Helpers;

    public partial class CsvIntegrationControl : DevExpress.XtraEditors.XtraUserControl, IPluginControl
    {
        private const string ExportInfo = "Выгрузка csv данных.";
        private const string SuccessOperationInfo = "Операция выполнена успешно";

        /// <summary>
        /// Lets SetupProgressState be queued through BeginInvoke together with its bool argument.
        /// </summary>
        private delegate void SetupExportState(bool isExportInProgress);

        /// <summary>
        /// Null if Plugin was given some other IPlugin, because the "as" cast yields null and no
        /// events are then subscribed.
        /// </summary>
        private CsvIntegrationPlugin plugin;
        /// <summary>
        /// The same instance is passed to the plugin on every start. This panel can therefore still
        /// read IsManual after the plugin has dropped its own reference.
        /// </summary>
        private readonly ManualSettingsDto manualDto = new ManualSettingsDto();

        public IPlugin Plugin
        {
            get { return plugin; }
            set
            {
                plugin = value as CsvIntegrationPlugin;
                if (plugin != null)
                {
                    plugin.ProcessStarted += ExportingStarted;
                    plugin.ProcessStopped += ExportingStopped;
                }
            }
        }

        public DateTime DateFrom
        {
            get
            {
                return periodControl.DateFrom;
            }
        }

        public DateTime DateTo
        {
            get
            {
                return periodControl.DateTo;
            }
        }

        public CsvIntegrationControl()
        {
            // Set before InitializeComponent, so the value is already in place when the designer
            // code builds the period control.
            BrarovoDateEdit.SubscribeOnCafeSetupChanged = false;
            InitializeComponent();
            // Replaces the fixed design-time dates, so the panel opens on the current day.
            periodControl.SetPeriod(DatePeriod.CurrentDay);
        }

        /// <summary>
        ///  Процесс экспорта начался
        /// </summary>
        public void ExportingStarted(object sender, EventArgs args)
        {
            InvokeSetupProgressState(true);
        }

        /// <summary>
        /// Процесс экспорта закончился
        /// </summary>
        public void ExportingStopped(object sender, EventArgs args)
        {
            InvokeSetupProgressState(false);
        }

        private void buttonStartFull_Click(object sender, EventArgs e)
        {
            Start();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Only asks the plugin to stop. The run ends when the export code notices the request,
            // and the stop event then hides the button. Disabling it now blocks repeated clicks in
            // the meantime.
            plugin.StopAction();
            buttonCancel.Enabled = false;
        }

        /// <summary>
        /// Запуск экспорта в полном режиме
        /// </summary>
        private void Start()
        {
            // The plugin takes these values for the next run and drops them when it ends. IsManual
            // is reset here, once the run's end has been shown.
            manualDto.IsManual = true;
            manualDto.DateFrom = DateFrom;
            manualDto.DateTo = DateTo;
            manualDto.IgnoreNotClosedSessions = checkEditIgnoreNotClosedSessions.Checked;
            plugin.InitUiSettings(manualDto);
            // The run happens on a pool thread, so the UI stays responsive. The progress display
            // is switched by the plugin's events, not here.
            ThreadPool.QueueUserWorkItem(DoRunProcess);
        }

        private void DoRunProcess(object state)
        {
            try
            {
                plugin.ForcedRunProcess();
            }
            catch (Exception ex)
            {
                // Catching here keeps an exception from escaping the pool thread.
                GuiUtil.ShowErrorMessage(this, "Ошибка: " + ex.Message, ExportInfo);
            }
        }

        private void SetupProgressState(bool isExportInProgress)
        {
            // One chained assignment shows the label, bar and cancel button and enables cancel
            // when a run starts, and hides all of them when it stops.
            lblProgressBar.Visible = marqueeProgressBarControl.Visible = buttonCancel.Visible = buttonCancel.Enabled = isExportInProgress;
            buttonStartFull.Enabled = !isExportInProgress;
            lblProgressBar.Text = ExportInfo;
            if (!isExportInProgress)
            {
                // Scheduled runs leave IsManual false, so they end without a message. A manual run
                // reports success only when HandleError was not reached.
                if (manualDto.IsManual && !plugin.IsLastExportCorrupted())
                {
                    GuiUtil.ShowInfoMessage(this, SuccessOperationInfo);
                }

                manualDto.IsManual = false;
            }

            Refresh();
        }

        private void InvokeSetupProgressState(bool isExportInProgress)
        {
            // BeginInvoke queues the call without waiting and needs the control's window handle to
            // exist.
            BeginInvoke(new SetupExportState(SetupProgressState), isExportInProgress);
        }
    }
}
