/*
 * Three record classes pair a detail element picked in a view with the key of the group it was
 * picked for and a display name. Each constructor passes the element's id through BrirenorHash
 * into ElementHash, which is the ElementId's integer value. The selection filters then spot
 * already recorded elements by comparing that number and GroupKey, not the element objects. The
 * three classes differ only in the element type they hold: filled region, detail line or property
 * line.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;



namespace RevitToolkit
{
    public class RegionElementData
    {
        #region Gettr& Settr

        /// <summary>
        /// Selection filters compare this with the clicked view's key, so an element recorded under
        /// one key can still be picked under another.
        /// </summary>
        public string GroupKey { get { return _GroupKey; } set { _GroupKey = value; } }

        public string Name { get { return _Name; } set { _Name = value; } }

        /// <summary>
        /// Set once in the constructor from the element's id; setting Element later leaves this
        /// value unchanged.
        /// </summary>
        public long ElementHash { get { return _ElementHash; } set { _ElementHash = value; } }

        public FilledRegion Element { get { return _Element; } set { _Element = value; } }

        #endregion

        #region 필드



        private string _GroupKey;



        private string _Name;



        private long _ElementHash;



        private FilledRegion _Element;



        #endregion

        #region 생성자
        /// <param name="viewGroupKey"></param>
        /// <param name="name"></param>
        /// <param name="element2"></param>
        public RegionElementData(string viewGroupKey, string name, FilledRegion element2)
        {
            // element2 must not be null, since its Id is read; an element whose id value is 12345
            // gets ElementHash 12345.
            this.GroupKey = viewGroupKey;               // 속성
            this.Name = name;                           // 속성
            this.ElementHash = element2.Id.BrirenorHash(); // 속성
            this.Element = element2;                    // 속성
        }
        #endregion

    }

    public class DetailLineElementData
    {
        #region Gettr& Settr

        public string GroupKey { get { return _GroupKey; } set { _GroupKey = value; } }

        public string Name { get { return _Name; } set { _Name = value; } }

        public long ElementHash { get { return _ElementHash; } set { _ElementHash = value; } }

        public DetailLine Element { get { return _Element; } set { _Element = value; } }

        #endregion

        #region 필드



        private string _GroupKey;



        private string _Name;



        private long _ElementHash;



        private DetailLine _Element;



        #endregion

        #region 생성자
        /// <param name="viewGroupKey"></param>
        /// <param name="name"></param>
        /// <param name="element2"></param>
        public DetailLineElementData(string viewGroupKey, string name, DetailLine element2)
        {
            // The steps match the region record: the id's integer value becomes ElementHash for
            // the detail line filter's duplicate check.
            this.GroupKey = viewGroupKey;               // 속성
            this.Name = name;                           // 속성
            this.ElementHash = element2.Id.BrirenorHash(); // 속성
            this.Element = element2;                    // 속성
        }
        #endregion

    }

    public class PropertyLineElementData
    {
        #region Gettr& Settr

        public string GroupKey { get { return _GroupKey; } set { _GroupKey = value; } }

        public string Name { get { return _Name; } set { _Name = value; } }

        public long ElementHash { get { return _ElementHash; } set { _ElementHash = value; } }

        public PropertyLine Element { get { return _Element; } set { _Element = value; } }

        #endregion

        #region 필드



        private string _GroupKey;



        private string _Name;



        private long _ElementHash;



        private PropertyLine _Element;



        #endregion

        #region 생성자
        /// <param name="viewGroupKey"></param>
        /// <param name="name"></param>
        /// <param name="element2"></param>
        public PropertyLineElementData(string viewGroupKey, string name, PropertyLine element2)
        {
            // PanelBoundarySelectionFilter checks this record's GroupKey and ElementHash so a
            // property line cannot be picked twice for one view.
            this.GroupKey = viewGroupKey;               // 속성
            this.Name = name;                           // 속성
            this.ElementHash = element2.Id.BrirenorHash(); // 속성
            this.Element = element2;                    // 속성
        }
        #endregion

    }
}
