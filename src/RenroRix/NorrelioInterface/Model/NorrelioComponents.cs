/*
 * Message models exchanged with the tab about tracked components, serialised as JSON by their
 * property names. The tab sends pick actions and deletions for a tab id. The add-in answers with
 * the picked components, each keyed by its Norrelio id and tied to one or more long element ids,
 * and after copying filled regions it returns a pair of source and copy ids for each. Every list
 * property starts empty, so a payload that leaves one out still gives an empty list, not null.
 */
using System.Collections.Generic;

namespace RenroRix.NorrelioInterface.Model
{
    public enum PickComponentType
    {
        FloorArea,
        WallPropertyLine,
        WallPropertyLine2,
        Wall
    }

    /// <summary>
    /// One component to track: an element id tracks that element, none lets the user pick one.
    /// </summary>
    public class PickComponentAction
    {
        public string NorrelioTabId { get; set; }
        public string NorrelioComponentId { get; set; }
        public PickComponentType Type { get; set; }
        public long? ElementId { get; set; }
    }

    public class NorrelioAddComponentRequest
    {
        public List<PickComponentAction> PickActions { get; set; } = new List<PickComponentAction>();
    }

    public class NorrelioPickedComponent
    {
        /// <summary>
        /// Stores the caller's list itself, not a copy, so later changes to that list show here;
        /// FilledRegion and Line stay null until they are set afterwards.
        /// </summary>
        public NorrelioPickedComponent(string norrelioId, long? elementId, List<long> elementIds)
        {
            NorrelioId = norrelioId;
            ElementId = elementId;
            ElementIds = elementIds;
        }

        public string NorrelioId { get; set; }
        public long? ElementId { get; set; }
        public List<long> ElementIds { get; set; }
        public NorrelioFilledRegion FilledRegion { get; set; }
        public NorrelioLine Line { get; set; }
    }

    public class NorrelioAddComponentResponse
    {
        public string AreaUnits { get; set; }
        public string LengthUnits { get; set; }
        public List<NorrelioPickedComponent> PickedComponents { get; set; } = new List<NorrelioPickedComponent>();
    }

    public class NorrelioComponentDeleteRequest
    {
        public string NorrelioTabId { get; set; }
        public List<string> DeletedComponentNorrelioIds { get; set; } = new List<string>();
    }

    /// <summary>
    /// Every tracked shape, sent whenever the document changes.
    /// </summary>
    public class NorrelioFilledRegionUpdateRequest
    {
        public List<NorrelioFilledRegion> FilledRegions { get; set; } = new List<NorrelioFilledRegion>();
        public List<NorrelioLine> Lines { get; set; } = new List<NorrelioLine>();
        public string AreaUnits { get; set; }
        public string LengthUnits { get; set; }
        public NorrelioPoint ExternalAppMarkerLocation { get; set; }
    }

    public class RevitDuplicateFilledRegionsRequest
    {
        /// <summary>
        /// Element id values of the filled regions to copy; the copies are tracked under
        /// NewNorrelioTabId.
        /// </summary>
        public List<long> IdsToCopy { get; set; } = new List<long>();
        public string NewNorrelioTabId { get; set; }
    }

    public class RevitDuplicateIdPair
    {
        public RevitDuplicateIdPair(long sourceElementId, long duplicatedElementId, string norrelioId)
        {
            SourceElementId = sourceElementId;
            DuplicatedElementId = duplicatedElementId;
            NorrelioId = norrelioId;
        }

        public long SourceElementId { get; set; }
        public long DuplicatedElementId { get; set; }
        public string NorrelioId { get; set; }
    }

    public class RevitDuplicateFilledRegionsResponse
    {
        /// <summary>
        /// One pair per copied element, linking the source, the copy and the Norrelio id the copy
        /// is tracked under.
        /// </summary>
        public List<RevitDuplicateIdPair> ReplacedIds { get; set; } = new List<RevitDuplicateIdPair>();
    }
}
