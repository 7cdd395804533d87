// The start: does the host's part for the plugin. It creates the plugin in an AppDomain of its
// own, starts it on a settings file and a back-office data file, and shows the plugin's panel and
// its settings in a property grid.
namespace Example
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    using Brarovo.Integration.CSV;
    using Brarovo.IntegrationPlugin;
    using Brarovo.UI.Common;

    public static class Program
    {
        public const String DefaultSettingsFile = "CsvIntegrationSettings.xml";

        [STAThread]
        public static Int32 Main(String[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Использование: Example.exe <файл настроек> <файл данных>");
                return 2;
            }

            var settingsFile = Path.GetFullPath(args[0]);
            if (!File.Exists(settingsFile))
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultSettingsFile), settingsFile);
            }

            var plugin = CreatePlugin();
            try
            {
                plugin.Start(1, settingsFile, Path.GetFullPath(args[1]));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Плагин не запущен: {0}: {1}", ex.GetType().Name, ex.Message);
                return 1;
            }

            Application.EnableVisualStyles();
            Application.Run(new HostForm(plugin, settingsFile));
            return 0;
        }

        /// <summary>
        /// The plugin lives in an AppDomain of its own, so that the panel and the grid reach it
        /// across a boundary, as they do in the host.
        /// </summary>
        public static CsvIntegrationPlugin CreatePlugin()
        {
            var domain = AppDomain.CreateDomain("plugin", null, AppDomain.CurrentDomain.SetupInformation);
            var type = typeof(CsvIntegrationPlugin);
            return (CsvIntegrationPlugin)domain.CreateInstanceAndUnwrap(type.Assembly.FullName, type.FullName);
        }
    }

    public class HostForm : Form
    {
        private readonly CsvIntegrationPlugin plugin;
        private readonly String settingsFile;
        private readonly Control panel;
        private readonly PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill };

        public HostForm(CsvIntegrationPlugin plugin, String settingsFile)
        {
            this.plugin = plugin;
            this.settingsFile = settingsFile;
            Text = plugin.DisplayName;
            ClientSize = new Size(960, 420);
            panel = (Control)Activator.CreateInstance(plugin.GetControlPanelType());
            panel.Dock = DockStyle.Left;
            Controls.Add(grid);
            Controls.Add(panel);
            grid.PropertyValueChanged += SettingsEdited;
            plugin.SettingsChanged += PluginSettingsChanged;
            plugin.OnError += PluginError;
        }

        public override Object InitializeLifetimeService()
        {
            return null;
        }

        public void PluginSettingsChanged(Object sender, EventArgs e)
        {
            if (IsHandleCreated)
            {
                BeginInvoke((MethodInvoker)(() => grid.SelectedObject = plugin.Settings));
            }
        }

        public void PluginError(Exception ex)
        {
            Console.Error.WriteLine("Ошибка плагина: " + ex.Message);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ((IPluginControl)panel).Plugin = plugin;
            grid.SelectedObject = plugin.Settings;
        }

        /// <summary>
        /// The grid edits a copy: it goes back to the plugin, whose saved ids follow the ticks, and
        /// into the settings file.
        /// </summary>
        private void SettingsEdited(Object sender, PropertyValueChangedEventArgs e)
        {
            var settings = (BasePluginSettings)grid.SelectedObject;
            var xml = settings.GetSettingsAsString();
            plugin.Settings = settings;
            plugin.LoadSettings(xml);
            File.WriteAllText(settingsFile, xml);
        }
    }
}
