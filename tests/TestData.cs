using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Brarovo.Integration.CSV;
using Example;
using Xunit;

// The stand-in EntityManager is static: tests that use it in this AppDomain run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Writes back-office data and settings files: a chain with two departments, and three stores,
    /// the last of which has no code.
    /// </summary>
    public static class TestData
    {
        public static readonly Guid Chain = new Guid("10000000-0000-0000-0000-000000000001");
        public static readonly Guid Restaurant = new Guid("10000000-0000-0000-0000-000000000002");
        public static readonly Guid MainStore = new Guid("20000000-0000-0000-0000-000000000001");
        public static readonly Guid Bar = new Guid("20000000-0000-0000-0000-000000000002");
        public static readonly Guid Kitchen = new Guid("20000000-0000-0000-0000-000000000003");

        public static String NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        /// <summary>
        /// A closed cash session on each day, and a document of type 1 in the main store at noon.
        /// </summary>
        public static String Days(params DateTime[] days)
        {
            return String.Concat(days.Select(d => Session(d, true) + Document(1, "D" + d.Day, d.AddHours(12), MainStore)));
        }

        public static String Session(DateTime day, Boolean closed)
        {
            return String.Format(CultureInfo.InvariantCulture, "<session number='{0}' open='{1:s}' close='{2}' />", day.Day, day.AddHours(9), closed ? day.AddHours(23).ToString("s") : "");
        }

        public static String Document(Int32 type, String number, DateTime date, Guid store)
        {
            return String.Format(CultureInfo.InvariantCulture, "<document type='{0}' number='{1}' date='{2:s}' store='{3}' sum='100.5' />", type, number, date, store);
        }

        public static String WriteData(String folder, String body, Boolean chain = true)
        {
            var file = Path.Combine(folder, "data.xml");
            File.WriteAllText(file, String.Format(
                "<backoffice><node chain='{0}' department='{2}' /><department id='{1}' name='Сеть' />" +
                "<department id='{2}' name='Ресторан' parent='{1}' /><department id='10000000-0000-0000-0000-000000000003' name='Кафе' parent='{1}' />" +
                "<store id='{3}' name='Основной склад' code='S01' department='{2}' /><store id='{4}' name='Бар' code='S02' department='{2}' />" +
                "<store id='{5}' name='Кухня' code='' department='10000000-0000-0000-0000-000000000003' />{6}</backoffice>",
                chain.ToString().ToLower(), Chain, Restaurant, MainStore, Bar, Kitchen, body));
            return file;
        }

        public static String WriteSettings(String folder, String csvAttributes)
        {
            var file = Path.Combine(folder, "settings.xml");
            File.WriteAllText(file, String.Format("<settings><csv PathToFolder='{0}' {1} /></settings>", Path.Combine(folder, "out"), csvAttributes));
            return file;
        }
    }

    /// <summary>
    /// Starts the plugin as the example does, in an AppDomain of its own (or, for a host that keeps
    /// it beside its panel, in this one), and waits for the first run of its timer.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        private readonly ManualResetEvent stopped = new ManualResetEvent(false);

        public Host(String folder, String settingsAttributes, String data, Boolean inThisDomain = false)
        {
            Plugin = inThisDomain ? new CsvIntegrationPlugin() : Program.CreatePlugin();
            Plugin.ProcessStopped += ProcessStopped;
            Plugin.Start(1, TestData.WriteSettings(folder, settingsAttributes), TestData.WriteData(folder, data));
            Assert.True(stopped.WaitOne(TimeSpan.FromSeconds(30)));
        }

        public CsvIntegrationPlugin Plugin { get; private set; }

        public void ProcessStopped(Object sender, EventArgs e)
        {
            stopped.Set();
        }

        public override Object InitializeLifetimeService()
        {
            return null;
        }
    }
}
