/*
 * Exports back-office documents for date ranges into dated folders of CSV files. ExportManual
 * looks at the cash sessions of a range: it writes the selected stores and document types through
 * ExportImpl only when all sessions are closed or the caller chooses to ignore open ones. Export
 * runs the scheduled mode. It turns the scheduler's time of day and weekdays into run times
 * between two instants, exports the window of each run time from earliest to latest, and stops at
 * the first failure, which it keeps in Error. It returns the instant reached, which the caller
 * stores as the next starting point.
 */
namespace Brarovo.Integration.CSV
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Brarovo.Common;
    using Brarovo.Common.Extensions;
    using Brarovo.Data;
    using Brarovo.Framework.Common;
    using Brarovo.Framework.Data;
    using BrarovoExport.Core;
    using Brarovo.UI.Common.BackgroundTask;

    public class ExportToCsvHandler
    {
        /// <summary>
        /// Used only for log output.
        /// </summary>
        private const string DateFormat = "dd-MM-yy, HH:mm:ss";

        private readonly LogWrapper logWrapper;
        private readonly string path;
        private readonly IWorkerState workerState;
        /// <summary>
        /// Set only by Export when a run fails. ExportManual throws instead of setting it.
        /// </summary>
        public Exception Error { get; private set; }

        public ExportToCsvHandler(IWorkerState state, string path, LogWrapper logWrapper)
        {
            this.logWrapper = logWrapper;
            this.path = path;
            workerState = state;
            Directory.CreateDirectory(path);
        }

        public void ExportManual(DateTime from, DateTime to, bool ignoreNotClosedSessions, List<Guid> storeIds,
            List<int> docTypeIds)
        {
            // If the range has no sessions, nothing is exported and no error is raised.
            var sessions = ServiceClientFactory.SessionsService.GetSessionsByOperDay(from, to).CallSync();
            if (sessions.Any())
            {
                if (sessions.All(cs => cs.CloseDate.HasValue) || ignoreNotClosedSessions)
                {
                    // Document types and stores are filtered by their selected ids. Ids with no
                    // match are dropped, and an empty selection gives empty lists.
                    var docTypes = Csv1CDictionary.DocTypeToHeader.Keys.Where(d => docTypeIds.Contains(d.Id)).ToList();
                    var stores = EntityManager.INSTANCE.GetAll<Store>().Where(s => storeIds.Contains(s.Id)).ToList();
                    ExportImpl(from, to, stores, docTypes);
                }
                else
                {
                    // The message lists each session as open date/number/session id.
                    throw new BrarovoException(string.Format("There are not closed sessions: {0}.",
                        sessions.Select(cs => string.Format("{0}/{1}/{2}", cs.OpenDate.GetValueOrFakeDefault(), cs.Number, cs.SessionId.GetValueOrFakeDefault())).Join(", ")));
                }
            }
        }

        public DateTime? Export(DateTime from, DateTime to, CsvIntegrationSettings settings)
        {
            if (settings.Scheduler == null)
            {
                throw new BrarovoException("Не заданы настройки периода (Время, Период или Количество (дн.)) для выгрузки.");
            }

            var runTimes = GetRunTimes(from, to, settings.Scheduler);

            if (!runTimes.Any())
            {
                // With nothing due, the method returns `to`, so the caller moves the start date up
                // to now.
                return to;
            }

            DateTime? newLast = from;
            while (runTimes.Any())
            {
                var nextTime = runTimes.Min();
                // The window covers Days days and ends Offset + 1 days before the run day.
                // Example: Days = 3 and Offset = 1 with a run at 10 Mar 06:00 give 6 Mar to 8 Mar.
                var dateFrom = nextTime.TruncateTime().AddDays(-settings.Scheduler.Days).AddDays(-settings.Scheduler.Offset);
                var dateTo = dateFrom.AddDays(settings.Scheduler.Days - 1);

                try
                {
                    // Set before the export, so a failed run's time is the one returned.
                    // GetRunTimes keeps run times equal to `from`, so that run is due again on the
                    // next pass.
                    newLast = nextTime;
                    // A null setting counts as true, so unclosed sessions are then ignored.
                    ExportManual(dateFrom, dateTo, settings.IgnoreClosedSessions ?? true,
                        settings.SelectedStoresIds, settings.SelectedExDocumentTypeIds);
                    // A run time is removed only after it succeeds. A failure breaks out of the
                    // loop instead.
                    runTimes.Remove(nextTime);
                }
                catch (Exception ex)
                {
                    logWrapper.Log.Error(ex.Message, ex);
                    Error = ex;
                    break;
                }
            }

            return newLast;
        }

        private List<DateTime> GetRunTimes(DateTime from, DateTime to, SchedulerInfo schedulerInfo)
        {
            var result = new List<DateTime>();

            var selectedDays = schedulerInfo.SelectedDays.Select(d => d.Id).ToList();
            // Gives at most one candidate per calendar day, starting at midnight of from's day.
            // Example: from 1 Mar 10:00, to 3 Mar 08:00, time 09:00. The candidate 1 Mar 09:00 is
            // before `from` and is dropped, 2 Mar 09:00 is kept, and 3 Mar 09:00 is not before
            // `to` and is dropped.
            for (var date = from.TruncateTime(); date < to; date = date.AddDays(1))
            {
                // A null time means midnight. Milliseconds of the time are not used.
                var timeSpan = schedulerInfo.Time ?? TimeSpan.Zero;
                var runTime = new DateTime(date.Year, date.Month, date.Day, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
                var dayInfo = DayInfo.GetDayInfo((int)runTime.DayOfWeek);
                if (selectedDays.Contains(dayInfo.Id) && runTime < to && runTime >= from)
                {
                    result.Add(runTime);
                }
            }

            return result;
        }

        private void ExportImpl(
            DateTime from,
            DateTime to,
            List<Store> stores,
            List<ExternalDocumentType> docTypes)
        {
            // Stretches the range to the last second of the final day, so a `to` of 8 Mar becomes
            // 8 Mar 23:59:59.
            var lastDateTime = to.TruncateTime().AddDays(1).AddSeconds(-1);
            LogExportedDates(from, lastDateTime);
            var dateInterval = new DateInterval(from, lastDateTime);
            var loader = new Csv1CLoader(false, dateInterval, docTypes, stores);

            // Stores with no code stop the export before any documents are loaded.
            if (loader.StoresWithEmptyCodes.Any())
            {
                throw new BrarovoException(string.Format("Для складов - \"{0}\", в настройках BackOffice необходимо задать код.", loader.StoresWithEmptyCodes.AsString()));
            }

            var documents = loader.GetDocuments(true, workerState);
            var data = new List<Tuple<ExternalDocumentType, Csv1CData>>();
            foreach (var docPair in ExportDocumentRecordWrapperEx.Convert(documents, d => d.Export))
            {
                var converter = Csv1CDictionary.DocTypeToConverter[docPair.Key];
                converter.Update(docPair.Value);
                data.Add(new Tuple<ExternalDocumentType, Csv1CData>(docPair.Key, converter.Csv1CData));
            }

            string exportPath;
            // A span of at most one day gives a single-date folder: 6 Mar 00:00 to 6 Mar 23:59:59
            // makes "06.03.yy". A longer span gives a range: 6 Mar to 8 Mar 23:59:59 makes
            // "06.03.yy - 08.03.yy".
            if ((dateInterval.To.GetValueOrFakeDefault() - dateInterval.From.GetValueOrFakeDefault()).TotalDays > 1)
            {
                exportPath = Path.Combine(path, $"{dateInterval.From.GetValueOrFakeDefault():dd.MM.yy} - {dateInterval.To.GetValueOrFakeDefault():dd.MM.yy}");
            }
            else
            {
                exportPath = Path.Combine(path, $"{dateInterval.From.GetValueOrFakeDefault():dd.MM.yy}");
            }

            // The folder is created even when nothing is written, so a period with no documents
            // leaves an empty folder.
            if (!Directory.Exists(exportPath))
            {
                Directory.CreateDirectory(exportPath);
            }

            if (data.Any())
            {
                var csvExporter = new Csv1CDataSaver(exportPath, "[DocumentType]", "windows-1251");
                csvExporter.ExportData(data, dateInterval, workerState);
                // result.log is overwritten on each export into the same folder.
                File.WriteAllText(Path.Combine(exportPath, "result.log"), csvExporter.ExportedFilesInfoLog.ToString());
                logWrapper.Log.Info(csvExporter.Log);
            }
        }

        private void LogExportedDates(DateTime from, DateTime to)
        {
            logWrapper.Log.InfoFormat("Dates of importing: {0} - {1}.", from.ToString(DateFormat), to.ToString(DateFormat));
        }
    }
}
