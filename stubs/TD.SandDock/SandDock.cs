// Stand-in for the TD.SandDock docking library: each TabbedDocument is a tab page in the manager's TabControl.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TD.SandDock
{
    /// <summary>
    /// Keeps a list of created dock controls for lookup by Guid and shows opened ones as pages of
    /// one TabControl.
    /// </summary>
    public class SandDockManager : IDisposable
    {
        private readonly List<DockControl> controls = new List<DockControl>();

        public SandDockManager()
        {
            // A plain TabControl, unlike SandDock's own DocumentContainer type.
            DocumentContainer = new TabControl { Dock = DockStyle.Fill };
        }

        /// <summary>The tab control that shows the open documents.</summary>
        public TabControl DocumentContainer { get; }

        public DockControl FindControl(Guid guid)
        {
            return controls.Find(c => c.Guid == guid);
        }

        internal void Register(DockControl control) => controls.Add(control);

        internal void Unregister(DockControl control) => controls.Remove(control);

        public void Dispose() => DocumentContainer.Dispose();
    }

    public class DockControl : TabPage
    {
        private readonly SandDockManager manager;

        public DockControl(SandDockManager manager, Control control, string text) : base(text)
        {
            this.manager = manager;
            Name = text;
            control.Dock = DockStyle.Fill;
            Controls.Add(control);
            manager.Register(this);
        }

        public Guid Guid { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Only stored; nothing here saves or restores layout.
        /// </summary>
        public bool PersistState { get; set; }

        public bool AllowClose { get; set; } = true;

        public string TabText
        {
            get { return Text; }
            set { Text = value; }
        }

        public void Open()
        {
            TabControl tabs = manager.DocumentContainer;
            if (!tabs.TabPages.Contains(this))
                tabs.TabPages.Add(this);
            tabs.SelectedTab = this;
        }

        public void Close()
        {
            manager.DocumentContainer.TabPages.Remove(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                manager.Unregister(this);
            base.Dispose(disposing);
        }
    }

    public class TabbedDocument : DockControl
    {
        public TabbedDocument(SandDockManager manager, Control control, string text) : base(manager, control, text)
        {
        }
    }
}
