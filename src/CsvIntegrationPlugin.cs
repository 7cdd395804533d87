/*
 * Exports documents to CSV on a schedule, or once for a period chosen in the panel. The panel
 * passes its values through InitUiSettings and then starts a run. ExportData reads the manual
 * values once, takes either the manual branch or the scheduled branch, and in its finally block
 * clears those values and the cancellation flag. On the scheduled branch the handler returns the
 * instant it reached, and that instant is saved as the new start date, so the next pass resumes
 * there. Errors from either branch mark the export as corrupted, are logged, raised as an event
 * and sent as a client notification.
 */
namespace Brarovo.Integration.CSV
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;

    using Brarovo.Common.Extensions;
    using Brarovo.Data;
    using Brarovo.Framework.Common;
    using Brarovo.Framework.Data;
    using Brarovo.IntegrationPlugin;
    using BrarovoExport.Core;
    using Brarovo.UI.Common.BackgroundTask;

    public class CsvIntegrationPlugin : BaseIntegrationPlugin, IWorkerState
    {
        /// <summary>
        /// Set by InitUiSettings and cleared when a run ends. Null means the next run takes the
        /// scheduled path.
        /// </summary>
        private ManualSettingsDto manualDto;

        private const string EmailSubject = "Ошибка выгрузки документов в csv формате";
        private const string ExportingDataStr = "Exporting CSV data";
        private const string StartedStr = " started";
        private const string FinishedStr = " finished";
        private const string ErrorStr = " error: ";
        private const string DotStr = ".";

        internal const string TransferType = "CSVIntegration";
        internal const string PluginName = "Выгрузка данных в csv формате.";

        /// <summary>
        /// Cleared at the start of each run and set only by HandleError, so it describes the most
        /// recent run.
        /// </summary>
        private bool isLastExportCorrupted;
        private CsvIntegrationSettings settings = new CsvIntegrationSettings();

        /// <summary>
        /// Set by StopAction and cleared when ExportData finishes. Export code reads it through the
        /// IWorkerState it was handed.
        /// </summary>
        public bool CancellationPending { get; set; }

        public override BasePluginSettings Settings
        {
            get { return settings; }
            // Throws InvalidCastException for any other settings type.
            set { settings = (CsvIntegrationSettings)value; }
        }

        public override string DisplayName
        {
            get { return PluginName; }
        }

        /// <summary>
        /// Получить статус крайней выгрузки.
        /// </summary>
        public bool IsLastExportCorrupted()
        {
            return isLastExportCorrupted;
        }

        protected override void OnStart()
        {
            base.OnStart();
            var serverInstance = EntityManager.INSTANCE.GetAll<ServerInstance>().FirstOrDefault();
            // Fills the settings with every known document type, all stores that are not deleted,
            // and the first server instance, which is null if there is none.
            settings.InitData(Csv1CDictionary.DocTypeToHeader.Keys.ToList(), EntityManager.INSTANCE.GetAllNotDeleted<Store>().ToList(), serverInstance);
            RefreshSettings();
        }

        protected override void RunPeriodicalProcess()
        {
            // Locks on the plugin instance, so runs that reach this point happen one after another
            // and never share StartDate or manualDto at the same time.
            lock (this)
            {
                ExportData();
            }
        }

        private void ExportData()
        {
            logWrapper.Log.InfoFormat(ExportingDataStr + StartedStr + DotStr);
            // The constructor creates the export folder. It runs before the try, so a failure here
            // leaves the method without reaching HandleError or the finally block.
            var exportHandler = new ExportToCsvHandler(this, settings.Path, logWrapper);
            var isManual = false;
            try
            {
                if (manualDto != null)
                {
                    isManual = manualDto.IsManual;
                }

                isLastExportCorrupted = false;
                if (isManual)
                {
                    // The manual branch neither reads nor moves StartDate. Its failures reach the
                    // catch below.
                    exportHandler.ExportManual(manualDto.DateFrom, manualDto.DateTo, manualDto.IgnoreNotClosedSessions,
                        settings.SelectedStoresIds, settings.SelectedExDocumentTypeIds);
                }
                else
                {
                    var startDateIsNew = false;
                    // With no stored start, the first scheduled pass begins at today's midnight.
                    if (settings.StartDate == null)
                    {
                        settings.StartDate = DateTime.Today;
                        startDateIsNew = true;
                    }

                    DateTime? newStartDate = exportHandler.Export(settings.StartDate.Value, DateTime.Now, settings);
                    logWrapper.Log.InfoFormat("Current date: {0}, new date: {1}", settings.StartDate.Value, newStartDate.HasValue ? string.Format("{0:d}", newStartDate.Value) : "is not set.");

                    // A returned date is stored only if it is later than the current one, or if
                    // the start date was just created, so today gets saved. Example: with
                    // StartDate 1 Mar 00:00 and runs at 1 Mar 06:00 and 2 Mar 06:00, the handler
                    // returns 2 Mar 06:00, which is later, so it is saved.
                    if (newStartDate.HasValue && ((newStartDate.Value > settings.StartDate) || startDateIsNew))
                    {
                        settings.StartDate = newStartDate;
                        SavePluginSettings(settings.GetSettingsAsString());
                        RefreshSettings();
                        logWrapper.Log.InfoFormat("New date is set {0}", settings.StartDate.Value);
                    }

                    // The handler catches failures of single runs itself and keeps them in Error.
                    // That error is reported here, after the date reached has been saved.
                    if (exportHandler.Error != null)
                    {
                        HandleError(exportHandler.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
            finally
            {
                // Always clears cancellation and drops the manual request, so the next run,
                // scheduled or manual, starts uncancelled and defaults to the scheduled path. The
                // panel's own object keeps IsManual for its success message.
                CancellationPending = false;
                manualDto = null;
            }
            logWrapper.Log.InfoFormat(ExportingDataStr + FinishedStr + DotStr);
        }

        public override void LoadSettings(string settingsXml)
        {
            settings.Load(settingsXml);
        }

        public override Type GetControlPanelType()
        {
            return typeof(CsvIntegrationControl);
        }

        protected override void RegisterSingletonObjectForUsingThroughIpc(int pluginId)
        {
            RemotingHelper.RegisterSingletonObjectForUsingThroughIpc<CsvIntegrationPlugin, IPlugin>(pluginId);
        }

        public void InitUiSettings(ManualSettingsDto dto)
        {
            // Stores the reference rather than a copy, so the run sees the panel's object.
            manualDto = dto;
        }

        public void StopAction()
        {
            // Only sets the flag. The loader and saver get this object as their IWorkerState.
            CancellationPending = true;
        }

        private void HandleError(Exception ex)
        {
            // Setting this makes the panel skip its success message.
            isLastExportCorrupted = true;
            logWrapper.Log.ErrorFormat(ExportingDataStr + ErrorStr + ex.Message);
            RaiseOnErrorEvent(ex);
            IntegrationNotificationHelper.SendClientNotification(settings, ProblemSeverity.ERROR, true, EmailSubject, typeof(CsvIntegrationPlugin).Name, ex);
        }
    }
}
