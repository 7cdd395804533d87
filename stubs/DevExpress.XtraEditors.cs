// Stand-in for DevExpress.XtraEditors: thin subclasses of the WinForms controls that the panel's
// designer code uses.
namespace DevExpress.XtraEditors
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class XtraUserControl : UserControl
    {
        /// <summary>
        /// The plugin calls the panel back from its own AppDomain, so the panel's lease never ends.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public class SimpleButton : Button
    {
    }

    public class LabelControl : Label
    {
    }

    /// <summary>
    /// Holds the editor's layout while the designer sets it up.
    /// </summary>
    public class EditorProperties : ISupportInitialize
    {
        protected readonly Control Owner;

        public EditorProperties(Control owner)
        {
            Owner = owner;
        }

        public void BeginInit()
        {
            Owner.SuspendLayout();
        }

        public void EndInit()
        {
            Owner.ResumeLayout();
        }
    }

    public class CheckEditProperties : EditorProperties
    {
        public CheckEditProperties(Control owner) : base(owner)
        {
        }

        public String Caption
        {
            get { return Owner.Text; }
            set { Owner.Text = value; }
        }
    }

    public class CheckEdit : CheckBox
    {
        public CheckEdit()
        {
            Properties = new CheckEditProperties(this);
        }

        public CheckEditProperties Properties { get; private set; }
    }

    public class MarqueeProgressBarControl : ProgressBar
    {
        public MarqueeProgressBarControl()
        {
            Style = ProgressBarStyle.Marquee;
            Properties = new EditorProperties(this);
        }

        public EditorProperties Properties { get; private set; }

        public Object EditValue
        {
            get { return Value; }
            set { Value = Convert.ToInt32(value); }
        }
    }
}
