/*
 * Three ISelectionFilter classes limit what a user may pick in Revit. One accepts filled regions
 * and property lines, one accepts filled regions only, and one accepts detail lines only. Each
 * rejects elements without a category, elements of other classes, and elements already recorded in
 * its list under the clicked view's key, matched by GroupKey and ElementHash. The two region
 * filters also reject filled regions whose type is named Localize.DividLine. The lists are kept by
 * reference, so records added after construction count at the next check, and AllowReference
 * accepts every reference.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

using System.Collections.Generic;
using System.Linq;


namespace RevitToolkit
{
    public class PanelBoundarySelectionFilter : ISelectionFilter
    {
        /// <summary>
        /// Used only to look up the element's type for the Localize.DividLine check.
        /// </summary>
        private Document _clickedViewDoc = null;
        private string _clickedViewUid = null;
        /// <summary>
        /// Both lists belong to the caller; the filter only reads them.
        /// </summary>
        private List<RegionElementData> _pannelList = null;
        private List<PropertyLineElementData> _boundaryList = null;

        /// <param name="doc"></param>
        /// <param name="clickedViewUid"></param>
        /// <param name="pannelList"></param>
        /// <param name="boundaryList"></param>
        public PanelBoundarySelectionFilter(Document doc, string clickedViewUid, List<RegionElementData> pannelList, List<PropertyLineElementData> boundaryList)
        {
            _clickedViewDoc = doc;
            _clickedViewUid = clickedViewUid;
            _pannelList = pannelList;
            _boundaryList = boundaryList;
        }

        public bool AllowElement(Element elem)
        {
            Category category = elem.Category;
            if (category == null)
            {
                return false;
            }

            // 지정한 패널, 경계선 등등이 아니면 걸러냄
            if (!(elem is FilledRegion || elem is PropertyLine))
            {
                return false;
            }

            // 이미 선택되어 있는지 체크
            if (_pannelList.Where(x => x.GroupKey == _clickedViewUid && x.ElementHash == elem.Id.BrirenorHash()).Any() ||
                _boundaryList.Where(x => x.GroupKey == _clickedViewUid && x.ElementHash == elem.Id.BrirenorHash()).Any()

                )
            {
                // Reached only when the same view key and id integer are already recorded; an
                // element recorded under another key still passes.
                return false;
            }



            ElementId elemTypeId = elem.GetTypeId();

            // 분리선의 경우는 필요하지 않음
            FilledRegionType elemType = _clickedViewDoc.GetElement(elemTypeId) as FilledRegionType;
            // A PropertyLine's type is not a FilledRegionType, so the cast yields null and the
            // null check lets property lines through.
            if (elemType != null && elemType.Name == Localize.DividLine)
            {
                return false;
            }


            return true;
        }
        public bool AllowReference(Reference reference, XYZ position)
        {
            // Only the element checks decide, since any reference on an allowed element is
            // accepted.
            return true;
        }

    }


    public class FilledRegionSelectionFilter : ISelectionFilter
    {
        private Document _clickedViewDoc = null;
        private string _clickedViewUid = null;

        private List<RegionElementData> _boundaryList = null;

        /// <param name="doc"></param>
        /// <param name="clickedViewUid"></param>
        /// <param name="boundaryList"></param>
        public FilledRegionSelectionFilter(Document doc, string clickedViewUid, List<RegionElementData> boundaryList)
        {
            _clickedViewDoc = doc;
            _clickedViewUid = clickedViewUid;
            _boundaryList = boundaryList;
        }

        public bool AllowElement(Element elem)
        {
            Category category = elem.Category;
            if (category == null)
            {
                return false;
            }

            // 혼합면이 아니면 걸러냄
            if (!(elem is FilledRegion))
            {
                return false;
            }


            // 이미 선택되어 있는지 체크
            if (_boundaryList.Where(x => x.GroupKey == _clickedViewUid && x.ElementHash == elem.Id.BrirenorHash()).Any())
            {
                // Rejects a region already recorded for this view; because the list is the
                // caller's, removing a record from it makes the region pickable again.
                return false;
            }



            ElementId elemTypeId = elem.GetTypeId();

            // 분리선의 경우는 필요하지 않음
            FilledRegionType elemType = _clickedViewDoc.GetElement(elemTypeId) as FilledRegionType;
            // Only FilledRegion elements reach this point, so the type is read as a
            // FilledRegionType, and a type named Localize.DividLine is rejected.
            if (elemType.Name == Localize.DividLine)
            {
                return false;
            }


            return true;
        }
        public bool AllowReference(Reference reference, XYZ position)
        {
            return true;
        }

    }



    public class DetailLineSelectionFilter : ISelectionFilter
    {
        private Document _clickedViewDoc = null;
        private string _clickedViewUid = null;

        private List<DetailLineElementData> _boundaryList = null;

        /// <param name="doc"></param>
        /// <param name="clickedViewUid"></param>
        /// <param name="boundaryList"></param>
        public DetailLineSelectionFilter(Document doc, string clickedViewUid, List<DetailLineElementData> boundaryList)
        {
            _clickedViewDoc = doc;
            _clickedViewUid = clickedViewUid;
            _boundaryList = boundaryList;
        }

        public bool AllowElement(Element elem)
        {
            Category category = elem.Category;
            if (category == null)
            {
                return false;
            }

            // 라인이 아니면 걸러냄
            if (!(elem is Autodesk.Revit.DB.DetailLine))
            {
                // DetailLine is named with its full namespace; unlike the region filters, no
                // type-name check follows.
                return false;
            }


            // 이미 선택되어 있는지 체크
            if (_boundaryList.Where(x => x.GroupKey == _clickedViewUid && x.ElementHash == elem.Id.BrirenorHash()).Any())
            {
                // The duplicate rule matches the other filters: both the clicked view key and the
                // id integer must match.
                return false;
            }


            return true;
        }
        public bool AllowReference(Reference reference, XYZ position)
        {
            return true;
        }

    }
}
