using System;

namespace Brarovo.Integration.CSV
{
    /// <summary>
    /// What the panel hands to the plugin for a manual export. It crosses the host's boundary as a
    /// copy.
    /// </summary>
    [Serializable]
    public class ManualSettingsDto
    {
        public Boolean IsManual { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public Boolean IgnoreNotClosedSessions { get; set; }
    }
}
