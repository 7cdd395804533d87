// Stand-in for Brarovo.IntegrationPlugin, the host's part of a plugin: the base that the host
// starts and runs on a timer, the settings base, remoting registration and client notices. The
// host keeps the settings in the file that it names at the start.
namespace Brarovo.IntegrationPlugin
{
    using System;
    using System.IO;
    using System.Runtime.Remoting;
    using System.Threading;
    using System.Xml;

    using log4net;
    using log4net.Config;

    using Brarovo.Data;
    using Brarovo.Framework.Common;
    using Brarovo.Framework.Data;

    public enum ProblemSeverity
    {
        ERROR
    }

    [Serializable]
    public abstract class BasePluginSettings
    {
        public static readonly ILog Log = LogManager.GetLogger(typeof(BasePluginSettings));

        private String settingsXml;

        public void Load(String xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            Load(document.DocumentElement);
            settingsXml = xml;
        }

        /// <summary>
        /// Saves into the XML that was loaded, so that nodes of other parts stay as they were.
        /// </summary>
        public String GetSettingsAsString()
        {
            var document = new XmlDocument();
            document.LoadXml(settingsXml);
            Save(document.DocumentElement);
            return document.OuterXml;
        }

        public virtual void Load(XmlNode settingsNode)
        {
            Log.DebugFormat("Loading {0}", GetType().Name);
        }

        public virtual void Save(XmlNode settingsNode)
        {
            Log.DebugFormat("Saving {0}", GetType().Name);
        }
    }

    [Serializable]
    public class IntegrationSettings : BasePluginSettings
    {
    }

    public static class RemotingHelper
    {
        public static void RegisterSingletonObjectForUsingThroughIpc<T, TInterface>(Int32 pluginId)
        {
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(T), typeof(TInterface).Name + pluginId, WellKnownObjectMode.Singleton);
        }
    }

    public static class IntegrationNotificationHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IntegrationNotificationHelper));

        public static void SendClientNotification(IntegrationSettings settings, ProblemSeverity severity, Boolean sendEmail, String subject, String source, Exception ex)
        {
            Log.ErrorFormat("Уведомление клиенту [{0}] {1} ({2}): {3}", severity, subject, source, ex.Message);
        }
    }

    public abstract class BaseIntegrationPlugin : MarshalByRefObject, IPlugin
    {
        protected readonly LogWrapper logWrapper;

        private String settingsFile;
        private Timer timer;

        protected BaseIntegrationPlugin()
        {
            logWrapper = new LogWrapper(GetType());
        }

        public event EventHandler ProcessStarted;
        public event EventHandler ProcessStopped;

        /// <summary>
        /// Raised when the plugin's settings change, so that the host shows them anew.
        /// </summary>
        public event EventHandler SettingsChanged;

        public event Action<Exception> OnError;

        public abstract BasePluginSettings Settings { get; set; }

        public abstract String DisplayName { get; }

        public abstract void LoadSettings(String settingsXml);

        public abstract Type GetControlPanelType();

        protected abstract void RunPeriodicalProcess();

        protected abstract void RegisterSingletonObjectForUsingThroughIpc(Int32 pluginId);

        /// <summary>
        /// Starts the plugin on the back office's data file with the settings that the host keeps
        /// in settingsFile, then runs the periodic process at once and each minute.
        /// </summary>
        public void Start(Int32 pluginId, String settingsFile, String dataFile)
        {
            BasicConfigurator.Configure();
            this.settingsFile = settingsFile;
            EntityManager.INSTANCE = new EntityManager(dataFile);
            RegisterSingletonObjectForUsingThroughIpc(pluginId);
            LoadSettings(File.ReadAllText(settingsFile));
            OnStart();
            timer = new Timer(RunOnTimer, null, 0, 60000);
        }

        public void ForcedRunProcess()
        {
            ProcessStarted?.Invoke(this, EventArgs.Empty);
            try
            {
                RunPeriodicalProcess();
            }
            finally
            {
                ProcessStopped?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        protected virtual void OnStart()
        {
            logWrapper.Log.InfoFormat("{0} started", DisplayName);
        }

        protected void SavePluginSettings(String settingsXml)
        {
            File.WriteAllText(settingsFile, settingsXml);
        }

        protected void RefreshSettings()
        {
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseOnErrorEvent(Exception ex)
        {
            OnError?.Invoke(ex);
        }

        private void RunOnTimer(Object state)
        {
            try
            {
                ForcedRunProcess();
            }
            catch (Exception ex)
            {
                logWrapper.Log.Error(ex.Message, ex);
            }
        }
    }
}
