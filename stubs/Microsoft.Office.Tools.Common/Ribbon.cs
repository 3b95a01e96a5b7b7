// Stand-in for the add-in runtime's ribbon and task-pane types (the mail client's add-in host
// can't be had here). The ribbon is a plain object model: the factory keeps every control it
// makes, so that the host stand-in can find a button by name and click it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public class CustomTaskPaneCollection : IDisposable
    {
        public void BeginInit() { }
        public void EndInit() { }
        public void Dispose() { }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControlEventArgs(RibbonControl control) { Control = control; }
        public RibbonControl Control { get; }
    }

    public class RibbonFactory
    {
        /// <summary>Every control made by this factory, in the order made.</summary>
        public List<RibbonControl> Controls { get; } = new List<RibbonControl>();

        public RibbonTab CreateRibbonTab() { return Made(new RibbonTab()); }
        public RibbonGroup CreateRibbonGroup() { return Made(new RibbonGroup()); }
        public RibbonButton CreateRibbonButton() { return Made(new RibbonButton()); }

        public RibbonControl Find(string name) { return Controls.LastOrDefault(c => c.Name == name); }

        private T Made<T>(T control) where T : RibbonControl
        {
            Controls.Add(control);
            return control;
        }
    }

    public abstract class RibbonControl
    {
        public string Name { get; set; }
        public string Label { get; set; }
    }

    public abstract class RibbonContainer : RibbonControl
    {
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }
        public void PerformLayout() { }
    }

    public class RibbonTab : RibbonContainer
    {
        public IList<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonGroup : RibbonContainer
    {
        public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
    }

    public class RibbonButton : RibbonControl
    {
        public RibbonControlSize ControlSize { get; set; }
        public Image Image { get; set; }
        public bool ShowImage { get; set; }
        public string SuperTip { get; set; }
        public event RibbonControlEventHandler Click;

        /// <summary>What the mail client does when the user clicks the button.</summary>
        public void PerformClick() { Click?.Invoke(this, new RibbonControlEventArgs(this)); }
    }

    public class RibbonBase : Component
    {
        public RibbonBase(RibbonFactory factory) { Factory = factory; }
        public RibbonFactory Factory { get; }
        public string Name { get; set; }
        public string RibbonType { get; set; }
        public IList<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }

    public class RibbonCollectionBase
    {
        private readonly Dictionary<Type, RibbonBase> ribbons = new Dictionary<Type, RibbonBase>();

        public RibbonCollectionBase(RibbonFactory factory) { Factory = factory; }
        protected RibbonFactory Factory { get; }

        /// <summary>One ribbon of each type, made on first use.</summary>
        protected T GetRibbon<T>() where T : RibbonBase, new()
        {
            RibbonBase ribbon;
            if (!ribbons.TryGetValue(typeof(T), out ribbon))
                ribbons[typeof(T)] = ribbon = new T();
            return (T)ribbon;
        }

        /// <summary>The ribbons of one window: a single window here, so the same collection.</summary>
        protected T GetRibbonContextCollection<T>(object window) where T : RibbonCollectionBase
        {
            return (T)this;
        }
    }
}
