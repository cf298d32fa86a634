// Stand-in for Revit's API: element ids, elements and element types, for building and running the add-in without Revit.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        /// <summary>
        /// Internal in this stub, while Revit exposes InvalidElementId publicly; the value -1 is
        /// the same.
        /// </summary>
        internal static readonly ElementId InvalidElementId = new ElementId(-1);

        private readonly long value;

        public ElementId(long id)
        {
            value = id;
        }

        public int IntegerValue
        {
            get { return (int)value; }
        }

        public override bool Equals(object obj)
        {
            return obj is ElementId other && other.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public static bool operator ==(ElementId a, ElementId b)
        {
            return a is null ? b is null : a.Equals(b);
        }

        public static bool operator !=(ElementId a, ElementId b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }

    public enum BuiltInCategory
    {
        OST_Levels,
        OST_Toposolid
    }

    public class Category
    {
        internal Category(BuiltInCategory? builtIn = null)
        {
            BuiltIn = builtIn;
        }

        internal BuiltInCategory? BuiltIn { get; }
    }

    public enum BuiltInParameter
    {
        HOST_AREA_COMPUTED,
        PROPERTY_AREA
    }

    public class Parameter
    {
        private readonly double value;

        internal Parameter(double value)
        {
            this.value = value;
        }

        public double AsDouble()
        {
            return value;
        }
    }

    public class Element
    {
        internal Element(Category category)
        {
            Category = category;
        }

        public ElementId Id { get; internal set; }
        public Category Category { get; }
        public virtual string Name { get; set; } = "";
        public bool IsValidObject { get; internal set; } = true;
        public ElementId OwnerViewId { get; internal set; } = ElementId.InvalidElementId;
        public Location Location { get; internal set; }

        internal Document Document { get; set; }
        internal ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        public ElementId GetTypeId()
        {
            return TypeId;
        }

        public Parameter get_Parameter(BuiltInParameter parameter)
        {
            double? value = ParameterValue(parameter);
            return value.HasValue ? new Parameter(value.Value) : null;
        }

        /// <summary>
        /// The options argument is ignored, so detail level, view and reference settings change
        /// nothing here, while Revit builds the geometry according to them.
        /// </summary>
        public GeometryElement get_Geometry(Options options)
        {
            return new GeometryElement(GeometryObjects());
        }

        internal virtual double? ParameterValue(BuiltInParameter parameter)
        {
            return null;
        }

        internal virtual IEnumerable<GeometryObject> GeometryObjects()
        {
            return Enumerable.Empty<GeometryObject>();
        }

        // Moves or rotates the element; by default only its location point.
        internal virtual void TransformBy(Transform transform)
        {
            if (Location is LocationPoint point)
            {
                point.Point = transform.OfPoint(point.Point);
            }
        }

        // A copy that is not yet in any document.
        internal virtual Element Copy()
        {
            Element copy = (Element)MemberwiseClone();
            copy.Id = null;
            copy.Document = null;
            copy.IsValidObject = true;
            copy.Location = Location?.CopyFor(copy);
            return copy;
        }

        // Called once the element has its id in a document.
        internal virtual void Added()
        {
        }

        internal void SetLocation(XYZ point)
        {
            Location = new LocationPoint(this, point);
        }
    }

    public class Location
    {
        internal Location(Element owner)
        {
            Owner = owner;
        }

        internal Element Owner { get; private set; }

        // Rotates the element about the axis (a bound line), by angle in radians.
        public bool Rotate(Line axis, double angle)
        {
            Owner.TransformBy(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.GetEndPoint(0)));
            // This stub always reports success, while Revit returns false when the element could
            // not be rotated.
            return true;
        }

        internal Location CopyFor(Element owner)
        {
            Location copy = (Location)MemberwiseClone();
            copy.Owner = owner;
            return copy;
        }
    }

    public class LocationPoint : Location
    {
        internal LocationPoint(Element owner, XYZ point)
            : base(owner)
        {
            Point = point;
        }

        public XYZ Point { get; internal set; }
    }

    public class ElementType : Element
    {
        internal ElementType(Category category)
            : base(category)
        {
        }

        public ElementType Duplicate(string name)
        {
            if (Document.Elements.Any(e => e.GetType() == GetType() && e.Name == name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use: " + name);
            }

            ElementType copy = (ElementType)Copy();
            copy.Name = name;
            return Document.Add(copy);
        }
    }

    public class Color
    {
        /// <summary>
        /// The three channels are thrown away here, while Revit's Color keeps them and returns them
        /// through Red, Green and Blue.
        /// </summary>
        public Color(byte red, byte green, byte blue)
        {
        }
    }

    public class FilledRegionType : ElementType
    {
        internal FilledRegionType()
            : base(Categories.DetailItems)
        {
        }

        public ElementId ForegroundPatternId { get; set; } = ElementId.InvalidElementId;
        public Color ForegroundPatternColor { get; set; } = new Color(0, 0, 0);
        public bool IsMasking { get; set; }
    }

    public class FilledRegion : Element
    {
        private List<CurveLoop> loops;

        private FilledRegion()
            : base(Categories.DetailItems)
        {
        }

        public static FilledRegion Create(Document document, ElementId typeId, ElementId viewId, IList<CurveLoop> boundaries)
        {
            if (!(document.GetElement(typeId) is FilledRegionType))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("typeId is not a filled region type.");
            }

            if (!(document.GetElement(viewId) is View) || document.GetElement(viewId) is View3D)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("viewId is not a view that can hold a filled region.");
            }

            if (boundaries == null || boundaries.Count == 0)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("A filled region needs at least one loop.");
            }

            FilledRegion region = new FilledRegion { TypeId = typeId, OwnerViewId = viewId, loops = boundaries.ToList() };
            return document.Add(region);
        }

        public IList<CurveLoop> GetBoundaries()
        {
            return loops.ToList();
        }

        internal override double? ParameterValue(BuiltInParameter parameter)
        {
            if (parameter != BuiltInParameter.HOST_AREA_COMPUTED)
            {
                return null;
            }

            return Area.Of(loops.Select(l => (IList<Curve>)l.ToList()).ToList());
        }

        internal override void TransformBy(Transform transform)
        {
            loops = loops.Select(l => l.CreateTransformed(transform)).ToList();
        }
    }

    // Property lines are drawn in a view, so the stand-in gives them that view as owner.
    public class PropertyLine : Element
    {
        private List<Curve> curves;

        private PropertyLine()
            : base(Categories.PropertyLines)
        {
        }

        // Setup for hosts and tests (the add-in never creates one): a property line from its curves,
        // loop after loop, drawn in the document's active view.
        public static PropertyLine Create(Document document, IList<Curve> curves)
        {
            return document.Add(new PropertyLine { OwnerViewId = document.ActiveView.Id, curves = curves.ToList() });
        }

        internal override double? ParameterValue(BuiltInParameter parameter)
        {
            if (parameter != BuiltInParameter.PROPERTY_AREA)
            {
                return null;
            }

            return Area.Of(Area.SplitIntoLoops(curves));
        }

        internal override IEnumerable<GeometryObject> GeometryObjects()
        {
            return curves;
        }

        internal override void Added()
        {
            curves = curves.Select(c => c.WithReference(new Reference(Id))).ToList();
        }

        internal override void TransformBy(Transform transform)
        {
            curves = curves.Select(c => c.CreateTransformed(transform).WithReference(c.Reference)).ToList();
        }
    }

    public class CurveElement : Element
    {
        internal CurveElement()
            : base(Categories.Lines)
        {
        }

        public Curve GeometryCurve { get; internal set; }

        internal override void Added()
        {
            GeometryCurve = GeometryCurve.WithReference(new Reference(Id));
        }

        internal override IEnumerable<GeometryObject> GeometryObjects()
        {
            return new[] { GeometryCurve };
        }

        internal override void TransformBy(Transform transform)
        {
            GeometryCurve = GeometryCurve.CreateTransformed(transform).WithReference(GeometryCurve.Reference);
        }
    }

    public class DetailCurve : CurveElement
    {
        internal DetailCurve()
        {
        }
    }

    public class DetailLine : DetailCurve
    {
        internal DetailLine()
        {
        }
    }

    public class ModelCurve : CurveElement
    {
        internal ModelCurve()
        {
        }
    }

    public class SketchPlane : Element
    {
        private SketchPlane()
            : base(null)
        {
        }

        internal Plane Plane { get; private set; }

        public static SketchPlane Create(Document document, Plane plane)
        {
            return document.Add(new SketchPlane { Plane = plane });
        }
    }

    public class GroupType : ElementType
    {
        internal GroupType()
            : base(Categories.DetailGroups)
        {
        }
    }

    public class Group : Element
    {
        internal Group()
            : base(Categories.DetailGroups)
        {
        }

        internal List<ElementId> Members { get; set; } = new List<ElementId>();

        public GroupType GroupType
        {
            get { return Document.GetElement(TypeId) as GroupType; }
        }

        // The members stay in the document as ordinary elements; their ids are returned.
        public ICollection<ElementId> UngroupMembers()
        {
            // Revit's ungroup also removes the group instance from the document. Here the group
            // stays in the document with an empty member list.
            List<ElementId> members = Members;
            Members = new List<ElementId>();
            return members;
        }

        internal override void TransformBy(Transform transform)
        {
            base.TransformBy(transform);
            foreach (ElementId member in Members)
            {
                Document.GetElement(member)?.TransformBy(transform);
            }
        }

        internal override Element Copy()
        {
            Group copy = (Group)base.Copy();
            copy.Members = new List<ElementId>();
            return copy;
        }
    }

    public class Level : Element
    {
        private Level()
            : base(Categories.Levels)
        {
        }

        public double Elevation { get; private set; }

        public static Level Create(Document document, double elevation)
        {
            int number = document.Elements.OfType<Level>().Count() + 1;
            return document.Add(new Level { Elevation = elevation, Name = "Level " + number });
        }
    }

    public class View : Element
    {
        internal View()
            : base(Categories.Views)
        {
        }

        /// <summary>
        /// There is no setter, so this is always false in the stub, while Revit reports whether the
        /// view is a template.
        /// </summary>
        public bool IsTemplate { get; }
    }

    public class ViewPlan : View
    {
        internal ViewPlan()
        {
        }
    }

    public class View3D : View
    {
        internal View3D()
        {
        }
    }

    public class Family : Element
    {
        internal Family()
            : base(Categories.Mass)
        {
        }

        internal List<ElementId> SymbolIds { get; } = new List<ElementId>();

        public ISet<ElementId> GetFamilySymbolIds()
        {
            return new HashSet<ElementId>(SymbolIds);
        }
    }

    public class FamilySymbol : ElementType
    {
        internal FamilySymbol()
            : base(Categories.Mass)
        {
        }

        public bool IsActive { get; private set; }

        public void Activate()
        {
            IsActive = true;
        }
    }

    public class FamilyInstance : Element
    {
        internal FamilyInstance()
            : base(Categories.Mass)
        {
        }
    }

    // An extrusion in a family document; its geometry is one plain solid.
    public class Form : Element
    {
        internal Form()
            : base(Categories.Mass)
        {
        }

        internal Solid Solid { get; set; }

        internal override IEnumerable<GeometryObject> GeometryObjects()
        {
            return new[] { Solid };
        }
    }

    public class FreeFormElement : Element
    {
        private FreeFormElement()
            : base(Categories.Mass)
        {
        }

        internal Solid Solid { get; private set; }

        public static FreeFormElement Create(Document document, Solid solid)
        {
            return document.Add(new FreeFormElement { Solid = solid });
        }

        internal override IEnumerable<GeometryObject> GeometryObjects()
        {
            return new[] { Solid };
        }
    }

    public class Toposolid : Element
    {
        private Toposolid()
            : base(Categories.Toposolid)
        {
        }

        public static Toposolid Create(Document document, IList<XYZ> points, ElementId typeId, ElementId levelId)
        {
            if (points == null || points.Count < 3)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("A toposolid needs at least three points.");
            }

            ElementType type = document.GetElement(typeId) as ElementType;
            if (type == null || type.Category?.BuiltIn != BuiltInCategory.OST_Toposolid)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("typeId is not a toposolid type.");
            }

            if (!(document.GetElement(levelId) is Level))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("levelId is not a level.");
            }

            // The points and the level are checked but not kept, so this toposolid has no
            // location, shape or geometry. Revit builds the solid from the points and hosts it on
            // the level.
            return document.Add(new Toposolid { TypeId = typeId });
        }
    }

    public enum FillPatternTarget
    {
        Drafting
    }

    public enum FillPatternHostOrientation
    {
        ToView
    }

    // A pattern made without any grid lines, which is a solid fill.
    public class FillPattern
    {
        public FillPattern(string name, FillPatternTarget target, FillPatternHostOrientation hostOrientation)
        {
            Name = name;
        }

        internal string Name { get; }

        public bool IsSolidFill
        {
            get { return true; }
        }
    }

    public class FillPatternElement : Element
    {
        private FillPattern pattern;

        private FillPatternElement()
            : base(null)
        {
        }

        public static FillPatternElement Create(Document document, FillPattern fillPattern)
        {
            return document.Add(new FillPatternElement { pattern = fillPattern, Name = fillPattern.Name });
        }

        public FillPattern GetFillPattern()
        {
            return pattern;
        }
    }

    public enum ImageTypeSource
    {
        Import
    }

    public class ImageTypeOptions
    {
        public ImageTypeOptions(string path, bool useRelativePath, ImageTypeSource sourceType)
        {
            // The relative-path flag and the source type are ignored here, while Revit keeps both
            // on the options.
            Path = path;
        }

        internal string Path { get; }
    }

    public class ImageType : ElementType
    {
        private ImageType()
            : base(Categories.RasterImages)
        {
        }

        public static ImageType Create(Document document, ImageTypeOptions options)
        {
            if (!File.Exists(options.Path))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The image file does not exist: " + options.Path);
            }

            return document.Add(new ImageType { Name = System.IO.Path.GetFileName(options.Path) });
        }
    }

    public enum BoxPlacement
    {
        Center
    }

    public class ImagePlacementOptions
    {
        public ImagePlacementOptions(XYZ location, BoxPlacement placementPoint)
        {
            // The placement point is dropped here, so nothing records which point of the image box
            // lands on the location. Revit's options keep it.
            Location = location;
        }

        internal XYZ Location { get; }
    }

    public class ImageInstance : Element
    {
        private ImageInstance()
            : base(Categories.RasterImages)
        {
        }

        public double HeightScale { get; set; } = 1;
        public double WidthScale { get; set; } = 1;

        public static ImageInstance Create(Document document, View view, ElementId typeId, ImagePlacementOptions options)
        {
            // Only plan views are accepted here, while Revit also places images in other 2D views,
            // such as drafting views and sheets.
            if (!(view is ViewPlan))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The view does not support images.");
            }

            if (!(document.GetElement(typeId) is ImageType))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("typeId is not an image type.");
            }

            ImageInstance image = new ImageInstance { TypeId = typeId, OwnerViewId = view.Id };
            image.SetLocation(options.Location);
            return document.Add(image);
        }
    }

    internal static class Categories
    {
        internal static readonly Category DetailItems = new Category();
        internal static readonly Category PropertyLines = new Category();
        internal static readonly Category Lines = new Category();
        internal static readonly Category DetailGroups = new Category();
        internal static readonly Category Levels = new Category(BuiltInCategory.OST_Levels);
        internal static readonly Category Views = new Category();
        internal static readonly Category Mass = new Category();
        internal static readonly Category Toposolid = new Category(BuiltInCategory.OST_Toposolid);
        internal static readonly Category RasterImages = new Category();
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        UnknownFraming
    }
}
