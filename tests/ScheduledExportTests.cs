/*
 * Checks scheduled export in two ways. First through a hosted plugin, whose first timer run
 * catches up from a saved start date. Then directly through ExportToCsvHandler, with the test
 * itself as the handler's worker state. Handler loads December 1 to 12 into the static
 * EntityManager before building each handler. Export takes a start time, an end time and the
 * schedule, and returns the time of the last run it made, or the end time when no run fell due.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Brarovo.Data;
using Brarovo.Framework.Common;
using Brarovo.Framework.Data;
using Brarovo.Integration.CSV;
using Brarovo.UI.Common.BackgroundTask;
using Xunit;

namespace Tests
{
    public class ScheduledExportTests : IWorkerState
    {
        /// <summary>
        /// Never set to true here, so no run is cancelled.
        /// </summary>
        public Boolean CancellationPending { get; set; }

        [Fact]
        public void TimedRunExportsEachDueDayAndSavesTheLastRunTime()
        {
            var folder = TestData.NewFolder();
            var today = DateTime.Today;
            // Runs fall every day at midnight from four days ago through today, five in all; with
            // one day and no offset, each run exports the day before its own.
            new Host(folder, String.Format(CultureInfo.InvariantCulture, "StartDate='{0}' SchedulerInfo='0;1;2;3;4;5;6' SchedulerTime='00:00' SchedulerDays='1' SchedulerOffset='0'", today.AddDays(-4)),
                TestData.Days(Enumerable.Range(-6, 6).Select(d => today.AddDays(d)).ToArray()));

            var expected = Enumerable.Range(-5, 5).Select(d => today.AddDays(d).ToString("dd.MM.yy"));
            // Sorting by the parsed date keeps the order right even when the range crosses a month
            // boundary.
            Assert.Equal(expected, Directory.GetDirectories(Path.Combine(folder, "out")).Select(Path.GetFileName).OrderBy(n => DateTime.ParseExact(n, "dd.MM.yy", null)));
            var startDate = (String)XDocument.Load(Path.Combine(folder, "settings.xml")).Root.Element("csv").Attribute("StartDate");
            // The saved StartDate becomes the time of the last run, today at 00:00.
            Assert.Equal(today, DateTime.Parse(startDate, CultureInfo.InvariantCulture));
        }

        private ExportToCsvHandler Handler(String folder)
        {
            // A closed session and a type 1 document on each day from December 1 to 12.
            EntityManager.INSTANCE = new EntityManager(TestData.WriteData(folder, TestData.Days(Enumerable.Range(1, 12).Select(d => new DateTime(2026, 12, d)).ToArray())));
            return new ExportToCsvHandler(this, Path.Combine(folder, "out"), new LogWrapper(GetType()));
        }

        private static CsvIntegrationSettings Settings(String stores, params Int32[] days)
        {
            return new CsvIntegrationSettings
            {
                SelectedExDocumentTypeIds = new List<Int32> { 1 },
                SelectedStoresIds = new List<Guid> { new Guid(stores) },
                Scheduler = new SchedulerInfo { SelectedDays = days.Select(DayInfo.GetDayInfo).ToList(), Time = new TimeSpan(9, 30, 0), Days = 2, Offset = 1 }
            };
        }

        /// <summary>
        /// From Monday the 7th: runs on Mondays and Wednesdays at 09:30, each over two days that end
        /// a day before the run's own day.
        /// </summary>
        [Theory]
        [InlineData(14, 9, "04.12.26 - 05.12.26|06.12.26 - 07.12.26")]
        [InlineData(9.375, 7, "04.12.26 - 05.12.26")]
        public void ExportRunsOnTheTickedWeekdaysAtTheTimeOverDaysAndOffset(Double toDay, Int32 lastRunDay, String folders)
        {
            var folder = TestData.NewFolder();
            var handler = Handler(folder);
            // toDay is a day of December with a fraction: 9.375 gives December 9 at 09:00, before
            // that day's 09:30 run.
            var to = new DateTime(2026, 12, 1).AddDays(toDay - 1);

            // With toDay 14, the runs on Monday the 7th and Wednesday the 9th fall due, while the
            // 14th's 09:30 run is past the midnight end, so the last run is the 9th; with 9.375,
            // only the 7th runs.
            Assert.Equal(new DateTime(2026, 12, lastRunDay, 9, 30, 0), handler.Export(new DateTime(2026, 12, 7), to, Settings(TestData.MainStore.ToString(), 1, 3)));
            Assert.Equal(folders.Split('|'), Directory.GetDirectories(Path.Combine(folder, "out")).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Null(handler.Error);
        }

        [Fact]
        public void ExportWithoutTickedWeekdaysRunsNothing()
        {
            var folder = TestData.NewFolder();
            var to = new DateTime(2026, 12, 14);

            // With no weekday ticked no run falls due, so the end time comes back unchanged.
            Assert.Equal(to, Handler(folder).Export(new DateTime(2026, 12, 7), to, Settings(TestData.MainStore.ToString())));
            Assert.Empty(Directory.GetDirectories(Path.Combine(folder, "out")));
        }

        [Fact]
        public void StoreWithoutCodeFailsTheRunAndStopsTheSchedule()
        {
            var folder = TestData.NewFolder();
            var handler = Handler(folder);

            // The kitchen store has an empty code: the first run on the 7th fails, its time is
            // returned, and the Wednesday run never happens.
            Assert.Equal(new DateTime(2026, 12, 7, 9, 30, 0), handler.Export(new DateTime(2026, 12, 7), new DateTime(2026, 12, 14), Settings(TestData.Kitchen.ToString(), 1, 3)));
            Assert.IsType<BrarovoException>(handler.Error);
            Assert.Contains("Кухня", handler.Error.Message);
            Assert.Empty(Directory.GetDirectories(Path.Combine(folder, "out")));
        }
    }
}
