/*
 * Runs manual exports against one plugin hosted in its own AppDomain. Its data has closed sessions
 * on the 7th to 9th and the 11th, an open session on the 10th, and type 1 and 2 documents in the
 * main store and the bar. Each test calls Export, which passes the panel's period to
 * InitUiSettings and then runs ForcedRunProcess, so the settings are set again before every run.
 * Success is read back from IsLastExportCorrupted, and the written files are found in the out
 * folder under the period's name.
 */
using System;
using System.IO;
using System.Text;
using Brarovo.Integration.CSV;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives the plugin as the panel does: InitUiSettings with the panel's period, then
    /// ForcedRunProcess. Types 1 and 2 and the main store are ticked.
    /// </summary>
    public class ManualExportTests
    {
        /// <summary>
        /// Day offsets in the tests count from this date: 0 is the 7th, and 3 is the 10th, whose
        /// session stays open.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 12, 7);

        private readonly String output;
        private readonly CsvIntegrationPlugin plugin;

        public ManualExportTests()
        {
            var folder = TestData.NewFolder();
            output = Path.Combine(folder, "out");
            // The type 1 document on the 8th is in the bar, outside the ticked store, so it must
            // not appear; the type 1 document on the 6th has no session on its day.
            plugin = new Host(folder, "ExDocumentTypes='1;2' Stores='" + TestData.MainStore + "'",
                TestData.Days(Day, Day.AddDays(1), Day.AddDays(2)) + TestData.Session(Day.AddDays(3), false) +
                TestData.Document(1, "ПН-2", Day.AddDays(1).AddHours(10), TestData.Bar) +
                TestData.Document(2, "РН-1", Day.AddDays(1).AddHours(23.5), TestData.MainStore) +
                TestData.Document(2, "РН-2", Day.AddDays(3).AddHours(10), TestData.MainStore) +
                TestData.Document(1, "ПН-0", Day.AddDays(-1).AddHours(10), TestData.MainStore) + TestData.Session(Day.AddDays(4), true)).Plugin;
        }

        /// <summary>
        /// Offsets are whole days from Day with both ends included, so Export(0, 1, ...) covers the
        /// 7th and the 8th.
        /// </summary>
        private Boolean Export(Int32 firstDay, Int32 lastDay, Boolean ignoreNotClosedSessions)
        {
            plugin.InitUiSettings(new ManualSettingsDto { IsManual = true, DateFrom = Day.AddDays(firstDay), DateTo = Day.AddDays(lastDay), IgnoreNotClosedSessions = ignoreNotClosedSessions });
            plugin.ForcedRunProcess();
            return !plugin.IsLastExportCorrupted();
        }

        private static String[] Read(String file)
        {
            // The expected lines hold Cyrillic text, so the files are read in the code page the
            // checks assume.
            return File.ReadAllLines(file, Encoding.GetEncoding("windows-1251"));
        }

        [Fact]
        public void ExportWritesOneFilePerTickedTypeForTheTickedStoreAndPeriod()
        {
            Assert.True(Export(0, 1, true));

            // A two-day period is named by both of its dates in dd.MM.yy.
            var folder = Path.Combine(output, "07.12.26 - 08.12.26");
            // D7 and D8 come from Days, and the sum 100.5 is expected with two decimals.
            Assert.Equal(new[] { "Номер накладной;Дата;Склад;Сумма", "D7;07.12.2026 12:00;S01;100.50", "D8;08.12.2026 12:00;S01;100.50" }, Read(Path.Combine(folder, "Приходная накладная.csv")));
            // РН-1 at 23:30 falls after its session closes at 23:00 but still counts for the 8th.
            Assert.Equal(new[] { "Номер накладной;Дата;Склад;Сумма", "РН-1;08.12.2026 23:30;S01;100.50" }, Read(Path.Combine(folder, "Расходная накладная.csv")));
            // Two CSV files plus result.log.
            Assert.Equal(3, Directory.GetFiles(folder).Length);
            Assert.Contains("Расходная накладная.csv", File.ReadAllText(Path.Combine(folder, "result.log")));

            // One day gets a folder of its own date.
            Assert.True(Export(2, 2, false));
            // The 9th's session is closed, so the run succeeds without ignoring unclosed sessions;
            // only the type 1 file is written, because no type 2 document falls on that day.
            Assert.Single(Directory.GetFiles(Path.Combine(output, "09.12.26")), f => f.EndsWith(".csv"));
        }

        [Fact]
        public void PanelBesideThePluginKeepsItsManualFlagForTheSuccessMessage()
        {
            // Here the plugin gets the panel's own object, not a copy.
            var local = new Host(TestData.NewFolder(), "ExDocumentTypes='1' Stores='" + TestData.MainStore + "'", TestData.Days(Day), true).Plugin;
            // InitUiSettings receives this same object, and the check afterwards reads its
            // IsManual.
            var dto = new ManualSettingsDto { IsManual = true, DateFrom = Day, DateTo = Day };
            local.InitUiSettings(dto);
            local.ForcedRunProcess();

            // The panel's condition for "Операция выполнена успешно".
            Assert.True(dto.IsManual && !local.IsLastExportCorrupted());
        }

        [Fact]
        public void UnclosedSessionRefusesTheExportUnlessIgnored()
        {
            var folder = Path.Combine(output, "09.12.26 - 10.12.26");

            // The 10th's session has no close time, so the run fails and leaves no folder behind.
            Assert.False(Export(2, 3, false));
            Assert.False(Directory.Exists(folder));

            Assert.True(Export(2, 3, true));
            Assert.Equal(new[] { "Номер накладной;Дата;Склад;Сумма", "РН-2;10.12.2026 10:00;S01;100.50" }, Read(Path.Combine(folder, "Расходная накладная.csv")));
        }

        [Fact]
        public void PeriodWithoutSessionsOrDocumentsWritesNoFile()
        {
            // The 6th has a document but no session, the 11th a session but no document.
            Assert.True(Export(-1, -1, true));
            // The out folder must already exist here, because GetFileSystemEntries throws on a
            // missing folder.
            Assert.Empty(Directory.GetFileSystemEntries(output));

            Assert.True(Export(4, 4, true));
            // The 11th gets a folder, but no file is written into it.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(output, "11.12.26")));
        }

        [Fact]
        public void CancelStopsTheRunAsFailed()
        {
            // Cancelling before the run makes it fail with nothing written, and the pending flag
            // is clear again afterwards.
            plugin.StopAction();

            Assert.False(Export(0, 1, true));
            Assert.Empty(Directory.GetFileSystemEntries(output));
            Assert.False(plugin.CancellationPending);
        }
    }
}
