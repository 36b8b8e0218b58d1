// Stand-in for Revit's ribbon API (RevitAPIUI.dll): Revit is the host and is not rebuilt.
// It keeps what an add-in registers, so a host program can find the buttons and their commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class UIControlledApplication
    {
        private readonly List<string> _tabs = new();
        private readonly List<(string Tab, RibbonPanel Panel)> _panels = new();

        public IReadOnlyList<string> Tabs => _tabs;

        /// <summary>
        /// Here only a name already held is refused. Revit also limits how many custom tabs one
        /// session can create.
        /// </summary>
        public void CreateRibbonTab(string tabName)
        {
            if (_tabs.Contains(tabName))
                throw new ArgumentException("A tab with this name already exists.", nameof(tabName));
            _tabs.Add(tabName);
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            if (!_tabs.Contains(tabName))
                throw new ArgumentException("No tab with this name exists.", nameof(tabName));
            return _panels.Where(p => p.Tab == tabName).Select(p => p.Panel).ToList();
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (GetRibbonPanels(tabName).Any(p => p.Name == panelName))
                throw new ArgumentException("A panel with this name already exists.", nameof(panelName));
            var panel = new RibbonPanel(panelName);
            _panels.Add((tabName, panel));
            return panel;
        }
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new();

        internal RibbonPanel(string name) => Name = name;

        public string Name { get; }
        public IReadOnlyList<RibbonItem> Items => _items;

        /// <summary>
        /// Revit refuses an item whose name is already used in the panel. This stub adds repeated
        /// names without a check.
        /// </summary>
        public RibbonItem AddItem(RibbonItemData itemData)
        {
            RibbonItem item = itemData is PushButtonData data ? new PushButton(data) : new RibbonItem(itemData.Name);
            _items.Add(item);
            return item;
        }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name) => Name = name;
        public string Name { get; }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string Text { get; set; }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }

    public class RibbonItem
    {
        internal RibbonItem(string name) => Name = name;
        public string Name { get; }
        public string? ToolTip { get; set; }
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) : base(data.Name)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            ItemText = data.Text;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
        public string ItemText { get; set; }
        public ImageSource? Image { get; set; }
        public ImageSource? LargeImage { get; set; }
    }

    public static class TaskDialog
    {
        /// <summary>The host would show a dialog; the stand-in writes the message to the console.</summary>
        public static void Show(string title, string mainInstruction)
            => Console.WriteLine(title + ": " + mainInstruction);
    }
}
