// Stand-in for the host API (Autodesk.Revit.UI, .ApplicationServices, .Attributes): the
// application objects a host program creates and hands to the add-in's application and commands.
// The host raises Idling (and with it the external events that were raised) through RaiseIdling.
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        public Application(string versionBuild) { VersionBuild = versionBuild; }
        public string VersionBuild { get; }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Cancelled = -1, Succeeded = 0, Failed = 1 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    /// <summary>The elements a failed command hands back to the host to highlight.</summary>
    public class ElementSet : IEnumerable<Element>
    {
        private readonly List<Element> _list = new List<Element>();
        public bool Insert(Element element) { if (_list.Contains(element)) return false; _list.Add(element); return true; }
        public IEnumerator<Element> GetEnumerator() => _list.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application application) { Application = application; }
        public ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; set; }
        public event EventHandler<IdlingEventArgs> Idling;

        /// <summary>
        /// Runs one idle turn as the host does: raises Idling, then runs the handlers of the external
        /// events raised so far. Returns true when a handler asked to be raised again without delay.
        /// </summary>
        public bool RaiseIdling()
        {
            var args = new IdlingEventArgs();
            Idling?.Invoke(this, args);
            ExternalEvent.RunPending(this);
            return args.RaiseWithoutDelay;
        }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; Selection = new Selection.Selection { Document = document }; }
        public Document Document { get; }
        public Selection.Selection Selection { get; }
        public View ActiveView { get => Document.ActiveView; set => Document.ActiveView = value; }
    }

    /// <summary>The start-up view of the host: ribbon panels and the Idling event.</summary>
    public class UIControlledApplication
    {
        private readonly UIApplication _application;
        private readonly List<RibbonPanel> _panels = new List<RibbonPanel>();
        public UIControlledApplication(UIApplication application) { _application = application; }

        public event EventHandler<IdlingEventArgs> Idling
        {
            add => _application.Idling += value;
            remove => _application.Idling -= value;
        }

        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            var panel = new RibbonPanel();
            _panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels() => _panels.ToList();
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();
        internal RibbonPanel() { }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (_items.Any(i => i.Name == itemData.Name)) throw new ArgumentException("An item with this name is already on the panel.");
            RibbonItem item = itemData is PushButtonData data ? new PushButton(data) : throw new ArgumentException("Unsupported item.");
            _items.Add(item);
            return item;
        }

        public IList<RibbonItem> GetItems() => _items.ToList();
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }
        public string Name { get; }
        public string Text { get; set; }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name)
        {
            Text = text; AssemblyName = assemblyName; ClassName = className;
        }
        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public abstract class RibbonItem
    {
        protected RibbonItem(RibbonItemData data) { Name = data.Name; ItemText = data.Text; }
        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) : base(data)
        {
            AssemblyName = data.AssemblyName; ClassName = data.ClassName;
        }
        public string AssemblyName { get; }
        public string ClassName { get; }
        // Images are held as objects, so the class loads where WPF (PresentationCore) is missing.
        private object _largeImage, _image;
        public System.Windows.Media.ImageSource LargeImage { get => (System.Windows.Media.ImageSource)_largeImage; set => _largeImage = value; }
        public System.Windows.Media.ImageSource Image { get => (System.Windows.Media.ImageSource)_image; set => _image = value; }
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
    }

    public enum ExternalEventRequest { Accepted, Pending }

    /// <summary>A request the add-in raises from any thread; the host runs its handler on its next idle turn.</summary>
    public class ExternalEvent
    {
        private static readonly List<ExternalEvent> Raised = new List<ExternalEvent>();
        private readonly IExternalEventHandler _handler;
        private ExternalEvent(IExternalEventHandler handler) { _handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public ExternalEventRequest Raise()
        {
            lock (Raised)
            {
                if (Raised.Contains(this)) return ExternalEventRequest.Pending;
                Raised.Add(this);
                return ExternalEventRequest.Accepted;
            }
        }

        internal static void RunPending(UIApplication app)
        {
            List<ExternalEvent> due;
            lock (Raised) { due = Raised.ToList(); Raised.Clear(); }
            foreach (ExternalEvent e in due) e._handler.Execute(app);
        }
    }

    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Yes = 6, No = 7, Close = 8 }

    /// <summary>The host's message dialog, shown as a WinForms message box; its text is written to the console too, so a run can be read.</summary>
    public class TaskDialog
    {
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.WriteLine($"TaskDialog '{title}': {mainInstruction}");
            System.Windows.Forms.MessageBox.Show(mainInstruction, title);
            return TaskDialogResult.Close;
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs
    {
        internal bool RaiseWithoutDelay;
        public void SetRaiseWithoutDelay() => RaiseWithoutDelay = true;
    }
}
