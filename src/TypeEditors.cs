/*
 * Three drop-down editors for the property grid: a tick list over a list of items, a tree of
 * ticked nodes linked by Id and ParentId, and a schedule of weekdays, a time, a day count and an
 * offset. When the user edits a property, the grid calls EditValue, which builds the control from
 * the current value with CreateControl and waits until the drop-down closes. It then reads the
 * result back with GetValue. The two list editors write the ticks into the existing items and
 * return a new list holding them. The schedule editor builds a new object from the control alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Brarovo.Integration.CSV
{
    /// <summary>
    /// Shared base for the property-grid editors: the control drops down under the property, and
    /// when it closes a new value is built from it, so that the grid takes the edit as a change.
    /// </summary>
    public abstract class CsvBaseTypeEditor<TValue, TControl> : UITypeEditor where TControl : Control
    {
        /// <summary>
        /// DropDown makes the grid show an arrow button on the property and call EditValue when it
        /// is pressed.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
        {
            var control = CreateControl((TValue)value);
            ((IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService))).DropDownControl(control);
            return GetValue(control, (TValue)value);
        }

        protected abstract TControl CreateControl(TValue value);

        protected abstract TValue GetValue(TControl control, TValue value);
    }

    public class ExternalDocumentTypesEditor : CsvBaseTypeEditor<List<ExternalDocumentInfo>, CheckedListBox>
    {
        protected override CheckedListBox CreateControl(List<ExternalDocumentInfo> value)
        {
            var list = new CheckedListBox { CheckOnClick = true };
            foreach (var item in value)
            {
                // Items go in in the order of the list, each ticked as its Checked says; GetValue
                // depends on this order.
                list.Items.Add(item, item.Checked);
            }

            return list;
        }

        protected override List<ExternalDocumentInfo> GetValue(CheckedListBox control, List<ExternalDocumentInfo> value)
        {
            for (var i = 0; i < value.Count; i++)
            {
                // Box index i is list item i because the box is filled in the same order and never
                // sorted: ticking the second entry sets value[1].Checked. The items are changed in
                // place.
                value[i].Checked = control.GetItemChecked(i);
            }

            // ToList gives a new list that holds the same item objects, so the old list also sees
            // the new ticks.
            return value.ToList();
        }
    }

    /// <summary>
    /// Stores under their departments: a node whose ParentId is not in the list stands at the top.
    /// </summary>
    public class StoreTypeEditor : CsvBaseTypeEditor<List<StoreInfoNode>, TreeView>
    {
        protected override TreeView CreateControl(List<StoreInfoNode> value)
        {
            var tree = new TreeView { CheckBoxes = true, Height = 200 };
            // Every tree node is made before any is linked, so a parent may come after its child
            // in the list. A node's Name holds its Id as text, which is the key GetValue searches
            // by. Two entries with the same Id make ToDictionary throw.
            var nodes = value.ToDictionary(i => i.Id, i => new TreeNode(i.Name) { Name = i.Id.ToString(), Checked = i.Checked });
            foreach (var item in value)
            {
                TreeNode parent;
                (nodes.TryGetValue(item.ParentId, out parent) ? parent.Nodes : tree.Nodes).Add(nodes[item.Id]);
            }

            tree.ExpandAll();
            return tree;
        }

        protected override List<StoreInfoNode> GetValue(TreeView control, List<StoreInfoNode> value)
        {
            foreach (var item in value)
            {
                // Find searches every level by Name, that is by Id, and the first match is used. A
                // WinForms TreeView does not pass a parent's tick down to its children, so each
                // node keeps its own tick.
                item.Checked = control.Nodes.Find(item.Id.ToString(), true)[0].Checked;
            }

            return value.ToList();
        }
    }

    public class SchedulerTypeEditor : CsvBaseTypeEditor<SchedulerInfo, SchedulerTypeEditor.SchedulerControl>
    {
        /// <summary>
        /// Two columns: the day list spans both in the first row, and each later row holds a label
        /// on the left with its input on the right.
        /// </summary>
        public class SchedulerControl : TableLayoutPanel
        {
            public readonly CheckedListBox DaysOfWeek = new CheckedListBox { CheckOnClick = true, Height = 120, Dock = DockStyle.Fill };
            public readonly DateTimePicker Time = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "HH:mm", ShowUpDown = true, ShowCheckBox = true };
            /// <summary>
            /// Minimum stays at the NumericUpDown default of 0, so Days and Offset range from 0 to
            /// 365. A stored value outside that range makes the assignment in CreateControl throw.
            /// </summary>
            public readonly NumericUpDown Days = new NumericUpDown { Maximum = 365 };
            public readonly NumericUpDown Offset = new NumericUpDown { Maximum = 365 };

            public SchedulerControl()
            {
                ColumnCount = 2;
                Size = new System.Drawing.Size(230, 215);
                Controls.Add(DaysOfWeek);
                SetColumnSpan(DaysOfWeek, 2);
                Controls.AddRange(new Control[]
                {
                    new Label { Text = "Время" }, Time,
                    new Label { Text = "Количество (дн.)" }, Days,
                    new Label { Text = "Смещение (дн.)" }, Offset
                });
            }
        }

        protected override SchedulerControl CreateControl(SchedulerInfo value)
        {
            var control = new SchedulerControl();
            foreach (var day in DayInfo.DaysOfWeek)
            {
                // A day is ticked when SelectedDays holds a day with the same Id, so matching does
                // not depend on object identity.
                control.DaysOfWeek.Items.Add(day, value.SelectedDays.Any(d => d.Id == day.Id));
            }

            // With no time, the picker shows midnight today with its box unticked. A time of 09:30
            // shows today at 09:30 with the box ticked.
            control.Time.Value = DateTime.Today + (value.Time ?? TimeSpan.Zero);
            control.Time.Checked = value.Time.HasValue;
            control.Days.Value = value.Days;
            control.Offset.Value = value.Offset;
            return control;
        }

        protected override SchedulerInfo GetValue(SchedulerControl control, SchedulerInfo value)
        {
            // A new object is returned, and an unticked time becomes null. SelectedDays holds the
            // objects from DayInfo.DaysOfWeek in that list's order, not the objects from the old
            // value.
            return new SchedulerInfo
            {
                SelectedDays = control.DaysOfWeek.CheckedItems.Cast<DayInfo>().ToList(),
                Time = control.Time.Checked ? control.Time.Value.TimeOfDay : (TimeSpan?)null,
                Days = (Int32)control.Days.Value,
                Offset = (Int32)control.Offset.Value
            };
        }
    }
}
