// Stand-in for Revit's API: the ribbon (panels, buttons, tooltips) and product info, for building and running the add-in without Revit.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    public enum Tab
    {
        AddIns
    }

    public class UIControlledApplication
    {
        private readonly List<RibbonPanel> panels = new List<RibbonPanel>();

        // Setup for hosts and tests: what an add-in gets at startup.
        public UIControlledApplication()
        {
        }

        public List<RibbonPanel> GetRibbonPanels(Tab tab)
        {
            return panels.ToList();
        }

        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            if (panels.Any(p => p.Name == panelName))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("A panel named " + panelName + " already exists.");
            }

            RibbonPanel panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        internal RibbonPanel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        // A push button for push button data, a split button for split button data.
        public RibbonItem AddItem(RibbonItemData itemData)
        {
            RibbonItem item = RibbonItem.From(itemData, items);
            items.Add(item);
            return item;
        }

        // Reader for hosts and tests.
        public IList<RibbonItem> GetItems()
        {
            return items.ToList();
        }
    }

    public enum ContextualHelpType
    {
        Url
    }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath)
        {
            HelpPath = helpPath;
        }

        public string HelpPath { get; }
    }

    // Images are kept in object fields so the classes load where WPF does not exist.
    public abstract class RibbonItemData
    {
        private object toolTipImage;

        internal RibbonItemData(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }

        internal ContextualHelp ContextualHelp { get; private set; }

        public ImageSource ToolTipImage
        {
            get { return (ImageSource)toolTipImage; }
            set { toolTipImage = value; }
        }

        public void SetContextualHelp(ContextualHelp contextualHelp)
        {
            ContextualHelp = contextualHelp;
        }
    }

    public class PushButtonData : RibbonItemData
    {
        private object image;
        private object largeImage;

        /// <summary>
        /// In this stub the text argument is dropped, while Revit's PushButtonData keeps it as the
        /// button's Text.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className)
            : base(name)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }

        public ImageSource Image
        {
            get { return (ImageSource)image; }
            set { image = value; }
        }

        public ImageSource LargeImage
        {
            get { return (ImageSource)largeImage; }
            set { largeImage = value; }
        }
    }

    public class SplitButtonData : RibbonItemData
    {
        /// <summary>
        /// In this stub the text argument is dropped, while Revit's SplitButtonData keeps it as the
        /// button's Text.
        /// </summary>
        public SplitButtonData(string name, string text)
            : base(name)
        {
        }
    }

    public class RibbonItem
    {
        private ContextualHelp contextualHelp;

        internal RibbonItem(RibbonItemData data)
        {
            Name = data.Name;
            contextualHelp = data.ContextualHelp;
            Instance = new Autodesk.Windows.RibbonItem();
        }

        public string Name { get; }

        // The ribbon control underneath; Revit keeps it non-public and add-ins reach it by reflection.
        internal Autodesk.Windows.RibbonItem Instance { get; }

        public void SetContextualHelp(ContextualHelp contextualHelp)
        {
            this.contextualHelp = contextualHelp;
        }

        // Reader for hosts and tests.
        public ContextualHelp GetContextualHelp()
        {
            return contextualHelp;
        }

        internal static RibbonItem From(RibbonItemData data, IEnumerable<RibbonItem> siblings)
        {
            if (siblings.Any(i => i.Name == data.Name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("An item named " + data.Name + " already exists here.");
            }

            if (data is PushButtonData push)
            {
                return new PushButton(push);
            }

            if (data is SplitButtonData split)
            {
                return new SplitButton(split);
            }

            throw new Autodesk.Revit.Exceptions.ArgumentException("This kind of ribbon item is not supported.");
        }
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data)
            : base(data)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public class SplitButton : RibbonItem
    {
        private readonly List<PushButton> buttons = new List<PushButton>();

        internal SplitButton(SplitButtonData data)
            : base(data)
        {
        }

        public PushButton AddPushButton(PushButtonData buttonData)
        {
            PushButton button = (PushButton)From(buttonData, buttons);
            buttons.Add(button);
            return button;
        }

        // Reader for hosts and tests.
        public IList<PushButton> GetItems()
        {
            return buttons.ToList();
        }
    }
}

namespace Autodesk.Windows
{
    public class RibbonItem
    {
        internal RibbonItem()
        {
        }

        public object ToolTip { get; } = new RibbonToolTip();
    }

    public class RibbonToolTip
    {
        public System.Uri ExpandedVideo { get; set; }
    }
}

namespace UIFrameworkServices
{
    public static class InfoCenterService
    {
        public static string ProductNameVersion
        {
            // A fixed string in this stub, whereas in Revit it reports the name and version of the
            // running product.
            get { return "Autodesk Revit 2024"; }
        }
    }
}
