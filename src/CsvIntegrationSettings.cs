/*
 * Holds the CSV export settings and moves them between an XML settings node and editable
 * property-grid lists. Load reads the csv child node into plain values and saved id lists.
 * InitData must follow, because it uses those id lists to mark which document types and stores
 * start checked. Save writes the values back, keeping only items that are checked and saved, as
 * semicolon-separated ids in formats that Load parses again.
 */
using Brarovo.Data;
using Brarovo.Framework.Common;
using Brarovo.Framework.Xml;
using Brarovo.IntegrationPlugin;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Brarovo.Integration.CSV
{
    [Serializable]
    public class CsvIntegrationSettings : IntegrationSettings
    {
        private const string CsvSettings = "csv";
        /// <summary>
        /// Separates ids in the stored attributes, for example "3;7", unlike the comma used for
        /// display.
        /// </summary>
        private const Char ComplexDataSplitter = ';';

        private const string PathToFolderAttr = "PathToFolder";
        private const string StartDateAttr = "StartDate";        
        private const string IgnoreClosedSessionsAttr = "IgnoreClosedSessions";   
        private const string ExDocumentTypesAttr = "ExDocumentTypes";        
        private const string StoresAttr = "Stores";
        private const string SchedulerTimeAttr = "SchedulerTime";
        private const string SchedulerInfoAttr = "SchedulerInfo";
        private const string SchedulerDaysAttr = "SchedulerDays";
        private const string SchedulerOffsetAttr = "SchedulerOffset";

        [Category("Настройки экспорта csv документов")]
        [DisplayName("Выгружать в")]
        [Description("Путь на диске, куда будут выгружаться файлы")]
        public String Path { get; set; }

        [Category("Настройки экспорта csv документов")]
        [DisplayName("Дата последней выгрузки")]
        [Description("Дата будет автоматически смещаться после выгрузки данных")]
        public DateTime? StartDate { get; set; }

        [Category("Настройки экспорта csv документов")]
        [DisplayName("Игнорировать незакрытые кассовые смены.")]
        [Description("Если true, то при выгрузке игнорируются незакрытые кассовые смены")]
        public Boolean? IgnoreClosedSessions { get; set; }

        [Category("Настройки экспорта csv документов")]
        [DisplayName("Выгружаемые документы")]
        [Description("Список документов, которые будут выгружаться")]
        [Editor(typeof(ExternalDocumentTypesEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof (CheckedInfoTypeConverter<Int32>))]
        public List<ExternalDocumentInfo> ExDocumentTypes { get; set; }

        [Category("Настройки экспорта csv документов")]
        [DisplayName("Склады")]
        [Description("Список складов, по которым будут выгружаться данные")]
        [Editor(typeof(StoreTypeEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(CheckedInfoTypeConverter<Guid>))]
        public List<StoreInfoNode> Stores { get; set; }

        [Category("Настройки экспорта csv документов")]
        [DisplayName("Период")]
        [Description("Настройки интервала выгрузки")]
        [Editor(typeof(SchedulerTypeEditor), typeof(UITypeEditor))]
        [TypeConverter(typeof(SchedulerTypeConverter))]
        public SchedulerInfo Scheduler { get; set; }

        /// <summary>
        /// Ids read by Load; InitData uses them to set Checked, and they are hidden from the grid.
        /// </summary>
        [Browsable(false)]
        public List<Int32> SelectedExDocumentTypeIds { get; set; }

        [Browsable(false)]
        public List<Guid> SelectedStoresIds { get; set; }

        /// <summary>
        /// Rebuilds both lists from scratch, so checks come only from the loaded id lists. Document
        /// types are always listed, but stores are listed only when an instance is given.
        /// </summary>
        public void InitData(List<ExternalDocumentType> exDocumentTypes, List<Store> stores, ServerInstance instance)
        {
            this.ExDocumentTypes = new List<ExternalDocumentInfo>();
            this.Stores = new List<StoreInfoNode>();

            foreach (var docType in exDocumentTypes)
            {
                var item = new ExternalDocumentInfo(docType.Id, docType.ToString());

                if (SelectedExDocumentTypeIds.Contains(item.Id))
                    item.Checked = true;

                this.ExDocumentTypes.Add(item);
            }

            if (instance == null)
                return;

            // For a chain node, every store is listed together with its ancestor departments;
            // otherwise only stores of the node's own department are listed and no departments are
            // added.
            foreach (var storeItem in stores)
            {
                var parent = storeItem.NpeParent;

                while (parent != null)
                {
                    if (instance.CurrentNode.Chain)
                    {
                        // Departments are added unsaved, so checking one is neither written by
                        // Save nor shown by the converter; ParentId is the department's own parent
                        // id, or Guid.Empty at the top.
                        var dep = new StoreInfoNode(parent.Name, parent.Id, parent.Parent?.Id ?? Guid.Empty, false);
                        // A department shared by several stores is added once, matched by Id.
                        var existing = Stores.FirstOrDefault(si => si.Id.Equals(dep.Id));
                        if (existing == null) Stores.Add(dep);
                    }

                    parent = parent.Parent;
                }

                if (instance.CurrentNode.Chain || storeItem.DepartmentEntity.Id == instance.CurrentNode.RmsDepartment.Id)
                {
                    // Stores are saved nodes whose ParentId is their department id.
                    var si = new StoreInfoNode(storeItem.Name.Local, storeItem.Id, storeItem.DepartmentEntity.Id, true);

                    if (SelectedStoresIds.Contains(storeItem.Id))
                        si.Checked = true;

                    Stores.Add(si);
                }
            }
        }
        
        public override void Load(XmlNode settingsNode)
        {
            base.Load(settingsNode);

            // A missing csv child node is an error here and in Save, not a case for defaults.
            var csvSettings = settingsNode.SelectSingleNode(CsvSettings);
            if (csvSettings == null)
                throw new BrarovoException(String.Format("'{0}' must be defined for {1}", CsvSettings, GetType()));

            Path = csvSettings.GetAttrValue(PathToFolderAttr, @"C:\CSV");
            var ignoreClosedSessions = csvSettings.GetAttrValue(IgnoreClosedSessionsAttr, String.Empty);
            // An empty or missing attribute leaves the flag null; Convert.ToBoolean accepts True
            // or False in any letter case and throws on other text.
            if (!String.IsNullOrEmpty(ignoreClosedSessions))
                IgnoreClosedSessions = Convert.ToBoolean(ignoreClosedSessions);

            StartDate = GetDateTime(csvSettings, StartDateAttr);

            SelectedExDocumentTypeIds = GetSelectedIds<Int32>(csvSettings, ExDocumentTypesAttr);
            SelectedStoresIds = GetSelectedIds<Guid>(csvSettings, StoresAttr);
            // The time is stored as hh:mm, which parses as today's date at that time; only
            // TimeOfDay is kept, so 09:30 becomes a 09:30 TimeSpan.
            var time = GetDateTime(csvSettings, SchedulerTimeAttr);
            // Selected day ids map to DayInfo through GetDayInfo, which throws on an unknown id.
            Scheduler = new SchedulerInfo
            {                
                Time = time?.TimeOfDay,
                SelectedDays = GetSelectedIds<Int32>(csvSettings, SchedulerInfoAttr).Select(DayInfo.GetDayInfo).ToList(),
                Days = csvSettings.GetAttrValue(SchedulerDaysAttr, 0),
                Offset = csvSettings.GetAttrValue(SchedulerOffsetAttr, 0)
            };
        }

        public override void Save(XmlNode settingsNode)
        {
            base.Save(settingsNode);

            var csvSettings = settingsNode.SelectSingleNode(CsvSettings);
            if (csvSettings == null)
                throw new BrarovoException(String.Format("'{0}' must be defined for {1}", CsvSettings, GetType()));

            csvSettings.SetAttribute(PathToFolderAttr, Path);
            // Written in the invariant culture, so GetDateTime, which also parses invariantly,
            // reads the same value back whatever the machine's culture.
            csvSettings.SetAttribute(StartDateAttr, StartDate.HasValue ? StartDate.Value.ToString(CultureInfo.InvariantCulture) : String.Empty);
            // Bool ToString gives True or False, which Load converts back; null is written as
            // empty, so Load leaves the flag null.
            csvSettings.SetAttribute(IgnoreClosedSessionsAttr, IgnoreClosedSessions.HasValue ? IgnoreClosedSessions.ToString() : String.Empty);
            // Unchecked items and unsaved department nodes are dropped here, so they come back
            // unchecked after the next Load.
            csvSettings.SetAttribute(ExDocumentTypesAttr, JoinIdForCheckedItems(ExDocumentTypes));
            csvSettings.SetAttribute(StoresAttr, JoinIdForCheckedItems(Stores));

            // Scheduler must be set, as Load does, because its members are read directly.
            csvSettings.SetAttribute(SchedulerInfoAttr, String.Join(ComplexDataSplitter.ToString(), Scheduler.SelectedDays.Select(i => i.Id.ToString())));
            csvSettings.SetAttribute(SchedulerTimeAttr, Scheduler.Time.HasValue ? Scheduler.Time.Value.ToString("hh\\:mm", CultureInfo.InvariantCulture) : String.Empty);
            csvSettings.SetAttribute(SchedulerDaysAttr, Scheduler.Days.ToString());
            csvSettings.SetAttribute(SchedulerOffsetAttr, Scheduler.Offset.ToString());
        }

        private DateTime? GetDateTime(XmlNode node, String attr)
        {
            DateTime? dateTime = null;

            // Missing and empty attributes both yield null rather than an error.
            var dateTimeStr = node.GetAttrValue(attr, "");
            if (!dateTimeStr.IsNullOrEmpty())
            {
                DateTime dt;
                // Text that does not parse under the invariant culture throws instead of being
                // treated as absent.
                if (!DateTime.TryParse(dateTimeStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                {
                    throw new BrarovoException("failed parse date: " + dateTimeStr);
                }

                dateTime = dt;
            }

            return dateTime;
        }

        private List<T> GetSelectedIds<T>(XmlNode node, string attr)
        {
            // Empty pieces are skipped, so an empty attribute gives an empty list and "1;;2" gives
            // 1 and 2.
            var stringIds = node.GetAttrValue(attr, "").Split(ComplexDataSplitter).ToList();

            var selectedIds = new List<T>();
            foreach (var stringId in stringIds.Where(s => !String.IsNullOrEmpty(s)))
            {
                try
                {
                    // The standard converter for T parses each piece, such as "5" for Int32 or a
                    // Guid string for Guid.
                    var converter = TypeDescriptor.GetConverter(typeof(T));
                    selectedIds.Add((T)converter.ConvertFromString(stringId));
                }
                catch (Exception)
                {
                    // A bad piece is logged and rethrown, so one malformed id fails the whole
                    // load.
                    IntegrationSettings.Log.ErrorFormat("Couldn't convert {0}, to {1}", stringId, typeof (T).Name);
                    throw;
                }
            }

            return selectedIds;
        }

        private String JoinIdForCheckedItems<T>(IEnumerable<ICheckedInfo<T>> items)
        {
            // For example, ids 3 checked, 5 unchecked and 7 checked give "3;7"; with no checked
            // items the result is an empty string, which GetSelectedIds reads back as an empty
            // list.
            return String.Join(ComplexDataSplitter.ToString(), items.Where(dt => dt.Checked && dt.IsSaved).Select(dt => dt.Id.ToString()));
        }
    }
}
