// Stand-in for Revit's API: commands, applications, UI documents, selection and exceptions, for building and running the add-in without Revit.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB
{
    public class ElementSet
    {
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        /// <summary>
        /// In this stub the mode is dropped, while Revit's attribute exposes it as Mode.
        /// </summary>
        public TransactionAttribute(TransactionMode mode)
        {
        }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ArgumentException : System.ArgumentException
    {
        public ArgumentException(string message)
            : base(message)
        {
        }
    }

    public class OperationCanceledException : System.OperationCanceledException
    {
        public OperationCanceledException(string message)
            : base(message)
        {
        }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Succeeded,
        Failed
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);

        string GetName();
    }

    // Raise hands the handler to the host, which runs it at once with its UIApplication.
    public class ExternalEvent : IDisposable
    {
        private IExternalEventHandler handler;
        private readonly UIApplication application;

        private ExternalEvent(IExternalEventHandler handler, UIApplication application)
        {
            this.handler = handler;
            this.application = application;
        }

        public static ExternalEvent Create(IExternalEventHandler handler)
        {
            return new ExternalEvent(handler, UIApplication.Host);
        }

        /// <summary>
        /// In Revit, Raise queues the request and the handler runs later, when Revit is idle, and
        /// the call returns an ExternalEventRequest; this stub returns nothing.
        /// </summary>
        public void Raise()
        {
            handler?.Execute(application);
        }

        public void Dispose()
        {
            handler = null;
        }
    }

    public class ExternalCommandData
    {
        // Setup for hosts and tests: the data a command gets, over the host's application.
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
            UIApplication.Host = application;
        }

        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        // Setup for hosts and tests: a new application with a new project document open and active.
        public UIApplication()
        {
            Application = new Autodesk.Revit.ApplicationServices.Application();
            ActiveUIDocument = new UIDocument(Document.NewProject(Application));
            Host = this;
        }

        // The application external events run with: the one last made or handed to a command.
        internal static UIApplication Host { get; set; }

        public UIDocument ActiveUIDocument { get; }
        public Autodesk.Revit.ApplicationServices.Application Application { get; }
    }

    public class UIDocument
    {
        private readonly List<UIView> openViews = new List<UIView>();

        internal UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection(this);
            openViews.Add(new UIView(document.ActiveView.Id));
        }

        public Document Document { get; }
        public Selection.Selection Selection { get; }

        public View ActiveView
        {
            get
            {
                return Document.ActiveView;
            }

            set
            {
                if (value == null || Document.GetElement(value.Id) != value)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The view is not a view of this document.");
                }

                Document.ActiveView = value;
                if (!openViews.Any(v => v.ViewId == value.Id))
                {
                    openViews.Add(new UIView(value.Id));
                }
            }
        }

        public IList<UIView> GetOpenUIViews()
        {
            return openViews.ToList();
        }

        /// <summary>
        /// In this stub only a missing element is caught, while Revit also brings the element into
        /// view.
        /// </summary>
        public void ShowElements(ElementId elementId)
        {
            if (Document.GetElement(elementId) == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("No element with id " + elementId + " in the document.");
            }
        }
    }

    public class UIView
    {
        internal UIView(ElementId viewId)
        {
            ViewId = viewId;
        }

        public ElementId ViewId { get; }

        // Nothing is drawn, so there is nothing to zoom.
        public void ZoomAndCenterRectangle(XYZ viewCorner1, XYZ viewCorner2)
        {
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType
    {
        Element
    }

    public enum ObjectSnapTypes
    {
        None
    }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);

        bool AllowReference(Reference reference, XYZ position);
    }

    // The user's part: a pick takes the first allowed element of the active view; a point pick answers the origin.
    public class Selection
    {
        private readonly UIDocument document;

        internal Selection(UIDocument document)
        {
            this.document = document;
        }

        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            ElementId viewId = document.ActiveView.Id;
            Element picked = new FilteredElementCollector(document.Document)
                .FirstOrDefault(e => e.OwnerViewId == viewId && (selectionFilter == null || selectionFilter.AllowElement(e)));
            if (picked == null)
            {
                throw new Autodesk.Revit.Exceptions.OperationCanceledException("Nothing left to pick.");
            }

            return new Reference(picked.Id);
        }

        public XYZ PickPoint(ObjectSnapTypes snapSettings, string statusPrompt)
        {
            return XYZ.Zero;
        }

        /// <summary>
        /// Empty in this stub, while Revit replaces the current selection with these ids.
        /// </summary>
        public void SetElementIds(ICollection<ElementId> elementIds)
        {
        }
    }
}
