// Stand-in for Revit's API: documents, transactions, collectors, creation and the application, for building and running the add-in without Revit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    // Keeps its elements in memory; ids increase from 1 across all documents and are never reused.
    public class Document
    {
        private List<Element> elements = new List<Element>();
        private List<ElementId> deletedSinceStart = new List<ElementId>();
        private static long nextId = 1;
        private readonly Autodesk.Revit.Creation.FamilyItemFactory familyCreate;

        internal Document(Autodesk.Revit.ApplicationServices.Application application, bool isFamilyDocument)
        {
            Application = application;
            IsFamilyDocument = isFamilyDocument;
            Create = new Autodesk.Revit.Creation.Document(this);
            if (isFamilyDocument)
            {
                familyCreate = new Autodesk.Revit.Creation.FamilyItemFactory(this);
            }
        }

        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        public View ActiveView { get; internal set; }
        public Autodesk.Revit.Creation.Document Create { get; }
        public Autodesk.Revit.Creation.FamilyItemFactory FamilyCreate
        {
            get
            {
                if (!IsFamilyDocument)
                {
                    throw new InvalidOperationException("Only a family document has FamilyCreate.");
                }

                return familyCreate;
            }
        }

        internal Autodesk.Revit.ApplicationServices.Application Application { get; }
        internal bool IsFamilyDocument { get; }
        internal Transaction OpenTransaction { get; set; }

        internal IEnumerable<Element> Elements
        {
            get { return elements; }
        }

        // A new project like a plain default one: a level at 0 with its (active) plan, a 3D view,
        // a filled region type and a toposolid type.
        internal static Document NewProject(Autodesk.Revit.ApplicationServices.Application application)
        {
            Document document = new Document(application, false);
            Level level = Level.Create(document, 0);
            document.ActiveView = document.Add(new ViewPlan { Name = level.Name });
            document.Add(new View3D { Name = "{3D}" });
            document.Add(new FilledRegionType { Name = "Filled Region" });
            document.Add(new ElementType(Categories.Toposolid) { Name = "Toposolid" });
            return document;
        }

        internal T Add<T>(T element) where T : Element
        {
            element.Id = new ElementId(nextId++);
            element.Document = this;
            element.IsValidObject = true;
            elements.Add(element);
            element.Added();
            return element;
        }

        public Element GetElement(ElementId id)
        {
            return id == null ? null : elements.FirstOrDefault(e => e.Id == id);
        }

        public Element GetElement(Reference reference)
        {
            return reference == null ? null : GetElement(reference.ElementId);
        }

        // Deleting a group deletes its members too. Answers every deleted id.
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            // Deletes without checking for an open transaction, as do the other changes in this
            // stub; Revit throws ModificationOutsideTransactionException when a document is
            // changed outside one.
            Element element = GetElement(elementId);
            if (element == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("No element with id " + elementId + " in the document.");
            }

            List<ElementId> deleted = new List<ElementId>();
            if (element is Group group)
            {
                foreach (ElementId member in group.Members.ToList())
                {
                    if (GetElement(member) != null)
                    {
                        deleted.AddRange(Delete(member));
                    }
                }
            }

            elements.Remove(element);
            element.IsValidObject = false;
            deletedSinceStart.Add(elementId);
            deleted.Add(elementId);
            return deleted;
        }

        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            List<ElementId> deleted = new List<ElementId>();
            foreach (ElementId id in elementIds.ToList())
            {
                if (!deleted.Contains(id))
                {
                    deleted.AddRange(Delete(id));
                }
            }

            return deleted;
        }

        // Writes a plain listing of the elements, one line each.
        public void SaveAs(string filepath, SaveAsOptions options)
        {
            if (File.Exists(filepath) && !options.OverwriteExistingFile)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The file already exists: " + filepath);
            }

            File.WriteAllLines(filepath, elements.Select(e => e.Id + " " + e.GetType().Name + " " + e.Name));
        }

        /// <summary>
        /// saveModified is ignored and nothing is saved, while Revit saves the changes first when
        /// it is true.
        /// </summary>
        public bool Close(bool saveModified)
        {
            DocumentClosing?.Invoke(this, new DocumentClosingEventArgs());
            return true;
        }

        // Loads a saved family file as a family named after the file, with one type of the same name.
        public bool LoadFamily(string filename, out Family family)
        {
            family = null;
            string name = Path.GetFileNameWithoutExtension(filename);
            if (!File.Exists(filename) || elements.OfType<Family>().Any(f => f.Name == name))
            {
                return false;
            }

            family = Add(new Family { Name = name });
            FamilySymbol symbol = Add(new FamilySymbol { Name = name });
            family.SymbolIds.Add(symbol.Id);
            return true;
        }

        internal void BeginTransaction(Transaction transaction)
        {
            if (OpenTransaction != null)
            {
                throw new InvalidOperationException("The document already has a transaction started.");
            }

            OpenTransaction = transaction;
            deletedSinceStart = new List<ElementId>();
        }

        internal List<Element> Snapshot()
        {
            return elements.ToList();
        }

        internal List<ElementId> EndTransaction()
        {
            OpenTransaction = null;
            List<ElementId> deleted = deletedSinceStart;
            deletedSinceStart = new List<ElementId>();
            return deleted;
        }

        internal void Restore(List<Element> snapshot)
        {
            foreach (Element element in elements.Except(snapshot))
            {
                element.IsValidObject = false;
            }

            foreach (Element element in snapshot)
            {
                element.IsValidObject = true;
            }

            elements = snapshot;
        }
    }

    public class Transaction : IDisposable
    {
        private readonly Document document;
        private List<Element> snapshot;

        public Transaction(Document document)
        {
            this.document = document;
        }

        public Transaction(Document document, string name)
            : this(document)
        {
        }

        /// <summary>
        /// Returns nothing here, whereas Revit's Start, Commit and RollBack return a
        /// TransactionStatus.
        /// </summary>
        public void Start()
        {
            document.BeginTransaction(this);
            snapshot = document.Snapshot();
        }

        /// <summary>
        /// The name is dropped; Revit shows a transaction's name in the undo list.
        /// </summary>
        public void Start(string name)
        {
            Start();
        }

        // Ends the transaction and tells the application which elements went away since Start.
        public void Commit()
        {
            CheckStarted();
            List<ElementId> deleted = document.EndTransaction();
            snapshot = null;
            document.Application.RaiseDocumentChanged(deleted);
        }

        public void RollBack()
        {
            CheckStarted();
            document.Restore(snapshot);
            document.EndTransaction();
            snapshot = null;
        }

        public void Dispose()
        {
            if (document.OpenTransaction == this)
            {
                RollBack();
            }
        }

        private void CheckStarted()
        {
            if (document.OpenTransaction != this)
            {
                throw new InvalidOperationException("The transaction has not been started.");
            }
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private IEnumerable<Element> elements;

        public FilteredElementCollector(Document document)
        {
            elements = document.Elements;
        }

        public FilteredElementCollector OfClass(Type type)
        {
            elements = elements.Where(type.IsInstanceOfType);
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            elements = elements.Where(e => e.Category?.BuiltIn == category);
            return this;
        }

        public FilteredElementCollector WhereElementIsElementType()
        {
            elements = elements.Where(e => e is ElementType);
            return this;
        }

        public FilteredElementCollector WhereElementIsNotElementType()
        {
            elements = elements.Where(e => !(e is ElementType));
            return this;
        }

        public IList<Element> ToElements()
        {
            return elements.ToList();
        }

        /// <summary>
        /// Enumerates even when no filter was applied, while Revit throws InvalidOperationException
        /// for a collector without a filter.
        /// </summary>
        public IEnumerator<Element> GetEnumerator()
        {
            return elements.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }
    }

    public class CopyPasteOptions
    {
    }

    public static class ElementTransformUtils
    {
        // Copies view-specific elements from one view into another; answers the copies' ids.
        public static ICollection<ElementId> CopyElements(View sourceView, ICollection<ElementId> elementsToCopy, View destinationView, Transform additionalTransform, CopyPasteOptions options)
        {
            Document document = sourceView.Document;
            List<ElementId> copies = new List<ElementId>();
            foreach (ElementId id in elementsToCopy)
            {
                Element element = document.GetElement(id);
                if (element == null || element.OwnerViewId != sourceView.Id)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("Element " + id + " is not owned by the source view.");
                }

                Element copy = element.Copy();
                copy.OwnerViewId = destinationView.Id;
                copy.TransformBy(additionalTransform ?? Transform.Identity);
                copies.Add(document.Add(copy).Id);
            }

            return copies;
        }

        public static void MoveElement(Document document, ElementId elementId, XYZ translation)
        {
            Find(document, elementId).TransformBy(Transform.CreateTranslation(translation));
        }

        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle)
        {
            Find(document, elementId).TransformBy(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.GetEndPoint(0)));
        }

        private static Element Find(Document document, ElementId elementId)
        {
            Element element = document.GetElement(elementId);
            if (element == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("No element with id " + elementId + " in the document.");
            }

            return element;
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Only deleted ids are carried; Revit's arguments also report added and modified element
        /// ids.
        /// </summary>
        private readonly List<ElementId> deleted;

        internal DocumentChangedEventArgs(List<ElementId> deleted)
        {
            this.deleted = deleted;
        }

        public ICollection<ElementId> GetDeletedElementIds()
        {
            return deleted.ToList();
        }
    }

    public class DocumentClosingEventArgs : EventArgs
    {
        internal DocumentClosingEventArgs()
        {
        }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        internal Application()
        {
        }

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        // A new, empty family document; the template file must exist.
        public Document NewFamilyDocument(string templateFileName)
        {
            if (!File.Exists(templateFileName))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The family template does not exist: " + templateFileName);
            }

            // Revit starts the family document from the template's contents; here the document is
            // always empty.
            return new Document(this, true);
        }

        internal void RaiseDocumentChanged(List<ElementId> deleted)
        {
            DocumentChanged?.Invoke(this, new DocumentChangedEventArgs(deleted));
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Document
    {
        private readonly Autodesk.Revit.DB.Document document;

        internal Document(Autodesk.Revit.DB.Document document)
        {
            this.document = document;
        }

        // A detail line for a line, a plain detail curve otherwise, owned by the view.
        public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
        {
            if (view == null || view is View3D)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("Detail curves need a view that is not a 3D view.");
            }

            DetailCurve curve = geometryCurve is Line ? new DetailLine() : new DetailCurve();
            curve.OwnerViewId = view.Id;
            curve.GeometryCurve = geometryCurve;
            return document.Add(curve);
        }

        // Groups the elements under a new group type; the group belongs to the view owning all members, if any.
        public Group NewGroup(ICollection<ElementId> elementIds)
        {
            List<Element> members = elementIds.Select(id => document.GetElement(id)).ToList();
            if (members.Count == 0 || members.Any(m => m == null))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The group members must be elements of the document.");
            }

            int number = document.Elements.OfType<GroupType>().Count() + 1;
            GroupType type = document.Add(new GroupType { Name = "Group " + number });
            List<ElementId> views = members.Select(m => m.OwnerViewId).Distinct().ToList();
            Group group = new Group { TypeId = type.Id, Members = elementIds.ToList(), Name = type.Name };
            group.OwnerViewId = views.Count == 1 ? views[0] : ElementId.InvalidElementId;
            group.SetLocation(XYZ.Zero);
            return document.Add(group);
        }

        // A new instance of the group type at the point, in the active view; it has no members of its own.
        public Group PlaceGroup(XYZ location, GroupType groupType)
        {
            // Revit also places copies of the group type's member elements with the new instance.
            Group group = new Group { TypeId = groupType.Id, Name = groupType.Name, OwnerViewId = document.ActiveView.Id };
            group.SetLocation(location);
            return document.Add(group);
        }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType)
        {
            if (!symbol.IsActive)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The family symbol is not active.");
            }

            FamilyInstance instance = new FamilyInstance { TypeId = symbol.Id, Name = symbol.Name };
            instance.SetLocation(location);
            return document.Add(instance);
        }
    }

    public class FamilyItemFactory
    {
        private readonly Autodesk.Revit.DB.Document document;

        internal FamilyItemFactory(Autodesk.Revit.DB.Document document)
        {
            this.document = document;
        }

        public ModelCurve NewModelCurve(Curve curve, SketchPlane sketchPlane)
        {
            if (sketchPlane.Plane.DistanceTo(curve.GetEndPoint(0)) > 1e-6 || sketchPlane.Plane.DistanceTo(curve.GetEndPoint(1)) > 1e-6)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The curve does not lie in the sketch plane.");
            }

            return document.Add(new ModelCurve { GeometryCurve = curve });
        }

        // The profile's curves come from the referenced curve elements; the solid is a plain object.
        public Form NewExtrusionForm(bool isSolid, ReferenceArray profile, XYZ direction)
        {
            List<Curve> curves = profile.Items
                .Select(r => (document.GetElement(r) as CurveElement)?.GeometryCurve)
                .ToList();
            if (curves.Count == 0 || curves.Any(c => c == null) || direction.IsZeroLength())
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("An extrusion needs curve references and a direction.");
            }

            // isSolid is ignored, so a void form is never made, whereas Revit makes a void form
            // when isSolid is false.
            return document.Add(new Form { Solid = new Solid() });
        }
    }
}
