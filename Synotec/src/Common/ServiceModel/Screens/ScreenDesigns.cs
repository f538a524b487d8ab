using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Synotec.Common.ServiceModel.Screens
{
    /// <summary>
    /// Declares no members; each design type carries its own "controls" list and the lookups over
    /// it.
    /// </summary>
    [DataContract]
    public abstract class ScreenDesignBase
    {
    }

    [DataContract]
    public class ListingDesign : ScreenDesignBase
    {
        /// <summary>
        /// Left null when the "controls" member is absent, so the lookups below use ?. and return
        /// null instead of throwing.
        /// </summary>
        [DataMember(Name = "controls")]
        public List<ListingDesignControl> Controls { get; set; }

        /// <summary>
        /// Returns the first control of this type, or null when Controls is null or none matches;
        /// later controls of the same type are ignored.
        /// </summary>
        public ListingDesignControl GetTitleBar() => Controls?.FirstOrDefault(c => c.Type == ListingDesignControlType.titleBar);

        public ListingDesignControl GetFilterBar() => Controls?.FirstOrDefault(c => c.Type == ListingDesignControlType.filterBar);

        public ListingDesignControl GetRowLine() => Controls?.FirstOrDefault(c => c.Type == ListingDesignControlType.rowLine);
    }

    [DataContract]
    public class ListingDesignControl : ScreenDesignControlBase
    {
        [DataMember(Name = "type")]
        public ListingDesignControlType Type { get; set; }

        [DataMember(Name = "interaction")]
        public ScreenDesignInteraction Interaction { get; set; }

        [DataMember(Name = "allowFilter")]
        public bool? AllowFilter { get; set; }

        [DataMember(Name = "defaultFilter")]
        public string DefaultFilter { get; set; }

        [DataMember(Name = "overrideDefaultFilter")]
        public bool? OverrideDefaultFilter { get; set; }

        [DataMember(Name = "searchRegex")]
        public string SearchRegex { get; set; }

        [DataMember(Name = "sortPriority")]
        public string SortPriority { get; set; }

        [DataMember(Name = "dsDisableCondStyles")]
        public bool? DSDisableCondStyles { get; set; }

        /// <summary>
        /// Nullable, so an absent binding can be told apart from 0.
        /// </summary>
        [DataMember(Name = "dsTitleBind")]
        public int? DSTitleBind { get; set; }

        [DataMember(Name = "dsTitleStyle")]
        public ScreenDesignFontStyle DSTitleStyle { get; set; }

        [DataMember(Name = "dsTitleRightBind")]
        public int? DSTitleRightBind { get; set; }

        [DataMember(Name = "dsTitleRightStyle")]
        public ScreenDesignFontStyle DSTitleRightStyle { get; set; }

        [DataMember(Name = "dsSubtitleBind")]
        public int? DSSubtitleBind { get; set; }

        [DataMember(Name = "dsSubtitleStyle")]
        public ScreenDesignFontStyle DSSubtitleStyle { get; set; }

        [DataMember(Name = "dsSubtitleRightBind")]
        public int? DSSubtitleRightBind { get; set; }

        [DataMember(Name = "dsSubtitleRightStyle")]
        public ScreenDesignFontStyle DSSubtitleRightStyle { get; set; }

        [DataMember(Name = "dsThumbnailBind")]
        public int? DSThumbnailBind { get; set; }

        [DataMember(Name = "dsRowBg")]
        public string DSRowBg { get; set; }

        [DataMember(Name = "dsRowBgBind")]
        public int? DSRowBgBind { get; set; }

        [DataMember(Name = "dsOrderBind")]
        public RowSortOrder DSOrderBind { get; set; }

        [DataMember(Name = "dsGroupBind")]
        public RowSortOrder DSGroupBind { get; set; }

        [DataMember(Name = "dsGroupByBind")]
        public int? DSGroupByBind { get; set; }

        [DataMember(Name = "dsGroupBg")]
        public string DSGroupBg { get; set; }

        [DataMember(Name = "dsGroupStyle")]
        public ScreenDesignFontStyle DSGroupStyle { get; set; }

        [DataMember(Name = "groupConditionalTarget")]
        public ScreenDesignStyleTarget GroupConditionalTarget { get; set; }
    }

    [DataContract]
    public class MappingDesign : ScreenDesignBase
    {
        [DataMember(Name = "controls")]
        public List<MappingDesignControl> Controls { get; set; }

        /// <summary>
        /// Returns the first matching control, or null when Controls is null or none matches;
        /// duplicates after the first are ignored.
        /// </summary>
        public MappingDesignControl GetTitleBar() => Controls?.FirstOrDefault(c => c.Type == MappingDesignControlType.titleBar);

        public MappingDesignControl GetFilterBar() => Controls?.FirstOrDefault(c => c.Type == MappingDesignControlType.filterBar);

        public MappingDesignControl GetPin() => Controls?.FirstOrDefault(c => c.Type == MappingDesignControlType.mapPin);
    }

    [DataContract]
    public class MappingDesignControl : ScreenDesignControlBase
    {
        [DataMember(Name = "type")]
        public MappingDesignControlType Type { get; set; }

        [DataMember(Name = "interaction")]
        public ScreenDesignInteraction Interaction { get; set; }

        [DataMember(Name = "allowFilter")]
        public bool? AllowFilter { get; set; }

        [DataMember(Name = "defaultFilter")]
        public string DefaultFilter { get; set; }

        [DataMember(Name = "overrideDefaultFilter")]
        public bool? OverrideDefaultFilter { get; set; }

        [DataMember(Name = "searchRegex")]
        public string SearchRegex { get; set; }

        /// <summary>
        /// Unlike the listing control, mapping members carry no "ds" prefix in their wire names, so
        /// the same setting has a different JSON name in each design.
        /// </summary>
        [DataMember(Name = "disableCondStyles")]
        public bool? DisableCondStyles { get; set; }

        [DataMember(Name = "showUser")]
        public bool? ShowUser { get; set; }

        [DataMember(Name = "mapType")]
        public GeoMapType MapType { get; set; }

        [DataMember(Name = "mapTileSourceUrl")]
        public string MapTileSourceUrl { get; set; }

        [DataMember(Name = "titleBind")]
        public int? TitleBind { get; set; }

        [DataMember(Name = "titleStyle")]
        public ScreenDesignFontStyle TitleStyle { get; set; }

        [DataMember(Name = "subtitleBind")]
        public int? SubtitleBind { get; set; }

        [DataMember(Name = "subtitleStyle")]
        public ScreenDesignFontStyle SubtitleStyle { get; set; }

        [DataMember(Name = "coordBind")]
        public int? CoordBind { get; set; }

        [DataMember(Name = "pinColor")]
        public string PinColor { get; set; }

        [DataMember(Name = "pinColorBind")]
        public int? PinColorBind { get; set; }

        [DataMember(Name = "clusterColor")]
        public string ClusterColor { get; set; }

        /// <summary>
        /// GeoJSON, or a formula giving it, drawn over the map.
        /// </summary>
        [DataMember(Name = "overlayGeo")]
        public string OverlayGeo { get; set; }
    }

    [DataContract]
    public class IconBoardDesign : ScreenDesignBase
    {
        [DataMember(Name = "controls")]
        public List<IconBoardDesignControl> Controls { get; set; }

        public IconBoardDesignControl GetTitleBar() => Controls?.FirstOrDefault(c => c.Type == IconBoardControlType.titleBar);
    }

    /// <summary>
    /// The Deprecated properties keep the wire names "iconTitle", "displayIcon" and "interaction",
    /// so data using those names still deserialises into them.
    /// </summary>
    [DataContract]
    public class IconBoardDesignControl : ScreenDesignControlBase
    {
        [DataMember(Name = "type")]
        public IconBoardControlType Type { get; set; }

        [DataMember(Name = "iconBtn")]
        public ScreenDesignButton IconBtn { get; set; }

        [DataMember(Name = "badgeBtn")]
        public ScreenDesignButton BadgeBtn { get; set; }

        [DataMember(Name = "iconTitle")]
        public ScreenDesignTranslationText DeprecatedIconTitle { get; set; }

        [DataMember(Name = "displayIcon")]
        public string DeprecatedDisplayIcon { get; set; }

        [DataMember(Name = "interaction")]
        public ScreenDesignInteraction DeprecatedInteraction { get; set; }
    }

    /// <summary>
    /// Where a choice question takes its options from; the app reads none of its fields.
    /// </summary>
    [DataContract]
    public class FormDesignChoicesDataSource
    {
    }

    /// <summary>
    /// Settings every screen has (Screen.BaseConfig).
    /// </summary>
    public class ScreenConfig
    {
        /// <summary>
        /// Null when unset, as distinct from any UserType value.
        /// </summary>
        public UserType? UserTypeReqd { get; set; }

        /// <summary>
        /// Revision of the designer that saved the screen.
        /// </summary>
        public int DesignerRev { get; set; }
    }
}
