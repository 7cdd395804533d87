/*
 * Checks how CsvIntegrationSettings loads from and saves to its csv element, how its properties
 * read as text through their type converters, and what its three UI type editors return. The test
 * class acts as both the service provider and the editor service: every GetService call returns
 * this, and DropDownControl runs the userEdit callback on the control an editor shows, in place of
 * the user's clicks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Brarovo.Data;
using Brarovo.Integration.CSV;
using BrarovoExport.Core;
using Xunit;

namespace Tests
{
    public class SettingsTests : IServiceProvider, IWindowsFormsEditorService
    {
        /// <summary>
        /// Set by Edit just before each EditValue call; DropDownControl applies it to the shown
        /// control.
        /// </summary>
        private Action<Control> userEdit;

        /// <summary>
        /// One store, in the restaurant department.
        /// </summary>
        private static readonly List<Store> Stores = new List<Store>
        {
            new Store { Id = TestData.MainStore, Name = new LocalizedName { Local = "Основной склад" }, DepartmentEntity = new DepartmentEntity { Id = TestData.Restaurant, Name = "Ресторан" } }
        };

        private static CsvIntegrationSettings Load(String csvAttributes)
        {
            var settings = new CsvIntegrationSettings();
            settings.Load("<settings><csv " + csvAttributes + " /></settings>");
            // Every known document type and a chain node.
            settings.InitData(Csv1CDictionary.DocTypeToHeader.Keys.ToList(), Stores, new ServerInstance { CurrentNode = new ServerNode { Chain = true } });
            return settings;
        }

        private static String Text(CsvIntegrationSettings settings, String property)
        {
            // Gives the text a property grid would show: the property's own converter applied to
            // its current value.
            return TypeDescriptor.GetProperties(settings)[property].Converter.ConvertToString(TypeDescriptor.GetProperties(settings)[property].GetValue(settings));
        }

        [Fact]
        public void SavedSettingsLoadBackWithTheirTicksScheduleAndTexts()
        {
            var settings = Load("ExDocumentTypes='1'");
            // A list with nothing ticked reads as (none), and an empty schedule reads as Days :
            // Offset with both set to 0.
            Assert.Equal("(none)", Text(settings, "Stores"));
            Assert.Equal("0 : 0", Text(settings, "Scheduler"));

            // Index 1 is the second type, id 2, next to the already ticked id 1.
            settings.ExDocumentTypes[1].Checked = true;
            // Single requires exactly one store entry with IsSaved.
            settings.Stores.Single(s => s.IsSaved).Checked = true;
            settings.Scheduler = new SchedulerInfo { SelectedDays = new List<DayInfo> { DayInfo.GetDayInfo(1), DayInfo.GetDayInfo(3) }, Time = new TimeSpan(9, 30, 0), Days = 2, Offset = 1 };
            settings.Path = "/tmp/csv";
            settings.IgnoreClosedSessions = true;
            // GetSettingsAsString wraps the attributes in the settings and csv elements; stripping
            // these lets Load take the result back as plain attributes.
            var loaded = Load(settings.GetSettingsAsString().Replace("<settings><csv", "").Replace("/></settings>", ""));

            Assert.Equal(new[] { 1, 2 }, loaded.SelectedExDocumentTypeIds);
            Assert.Equal(new[] { TestData.MainStore }, loaded.SelectedStoresIds);
            Assert.Equal("/tmp/csv", loaded.Path);
            Assert.True(loaded.IgnoreClosedSessions);
            Assert.Equal("Приходная накладная, Расходная накладная", Text(loaded, "ExDocumentTypes"));
            Assert.Equal("Основной склад", Text(loaded, "Stores"));
            // Days : Offset, then the time, then the ticked weekdays.
            Assert.Equal("2 : 1, 09:30, понедельник, среда", Text(loaded, "Scheduler"));
        }

        [Theory]
        [InlineData("SchedulerInfo='1;7'")]
        [InlineData("Stores='not-a-guid'")]
        public void LoadRefusesABadId(String csvAttributes)
        {
            // A weekday id of 7 lies past the 0 to 6 used elsewhere, and a store id must parse as
            // a Guid; either one makes Load throw.
            Assert.ThrowsAny<Exception>(() => new CsvIntegrationSettings().Load("<settings><csv " + csvAttributes + " /></settings>"));
        }

        private Object Edit(System.Drawing.Design.UITypeEditor editor, Object value, Action<Control> edit)
        {
            userEdit = edit;
            // The context is null and this is the provider, so the editor gets its editor service
            // from GetService.
            return editor.EditValue(null, this, value);
        }

        [Fact]
        public void EditorsReturnTheTickedValues()
        {
            var settings = Load("ExDocumentTypes='1' SchedulerInfo='0'");

            // Unticking item 0 clears the only ticked type, id 1.
            var types = (List<ExternalDocumentInfo>)Edit(new ExternalDocumentTypesEditor(), settings.ExDocumentTypes, c => ((CheckedListBox)c).SetItemChecked(0, false));
            // The editor hands back a different list from the one it was given.
            Assert.NotSame(settings.ExDocumentTypes, types);
            Assert.DoesNotContain(types, t => t.Checked);

            var stores = (List<StoreInfoNode>)Edit(new StoreTypeEditor(), settings.Stores, c =>
            {
                // The store sits one level down, under its department's node.
                var store = ((TreeView)c).Nodes[0].Nodes[0];
                Assert.Equal("Основной склад", store.Text);
                store.Checked = true;
            });
            Assert.Equal(new[] { "Основной склад" }, stores.Where(s => s.Checked).Select(s => s.Name));

            var scheduler = (SchedulerInfo)Edit(new SchedulerTypeEditor(), settings.Scheduler, c =>
            {
                var control = (SchedulerTypeEditor.SchedulerControl)c;
                // SchedulerInfo='0' had already ticked Sunday; item 0 of the list is Monday, so
                // both end up ticked and the text lists Monday first and Sunday last.
                control.DaysOfWeek.SetItemChecked(0, true);
                control.Time.Value = DateTime.Today.AddHours(9.5);
                control.Time.Checked = true;
                control.Days.Value = 2;
                control.Offset.Value = 1;
            });
            Assert.NotSame(settings.Scheduler, scheduler);
            Assert.Equal("2 : 1, 09:30, понедельник, воскресенье", new SchedulerTypeConverter().ConvertToString(scheduler));
        }

        Object IServiceProvider.GetService(Type serviceType)
        {
            return this;
        }

        void IWindowsFormsEditorService.DropDownControl(Control control)
        {
            userEdit(control);
        }

        void IWindowsFormsEditorService.CloseDropDown()
        {
        }

        DialogResult IWindowsFormsEditorService.ShowDialog(Form dialog)
        {
            // No dialog is expected, so none is shown.
            return DialogResult.None;
        }
    }
}
