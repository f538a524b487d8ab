/*
 * Models the serialized design of a detail screen as a list of typed controls, one of which can
 * act as the screen's title bar. GetTitleBar finds that control by its type. GetDefaultTitleBar
 * builds a complete one from the button and style factories in ScreenDesignControlModel.cs.
 * DetailDesignControl inherits the title and the four title-bar button slots from
 * ScreenDesignControlBase, and adds data binding, label, formatting and visibility fields for each
 * control.
 */
using Synotec.Common.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Synotec.Common.ServiceModel.Screens
{
    [DataContract]
    public class DetailDesign : ScreenDesignBase
    {
        [DataMember(Name = "controls")]
        public List<DetailDesignControl> Controls { get; set; }

        /// <summary>
        /// Returns the first control whose Type is titleBar, or null if there is none; Controls
        /// must be non-null, or the LINQ call throws.
        /// </summary>
        public DetailDesignControl GetTitleBar()
        {
            return Controls.FirstOrDefault(c => c.Type == DetailDesignControlType.titleBar);
        }

        /// <summary>
        /// The title goes through the translation constructor, so a title such as
        /// "Orders|deu:Aufträge" yields both an eng entry and a deu entry.
        /// </summary>
        public static DetailDesignControl GetDefaultTitleBar(string title)
        {
            var titleBar = new DetailDesignControl();
            titleBar.Type = DetailDesignControlType.titleBar;
            titleBar.Title = new ScreenDesignTranslationText(title);
            // Left slot 0 is a back-icon button that exits all screens; because its Decor is Bold,
            // ScreenDesignFontStyle.IsDefault reports this style as non-default.
            titleBar.TitleLeftBtn0 = new ScreenDesignButton
            {
                Icon = SystemIcon.Back.ToString(),
                Style = new ScreenDesignFontStyle
                {
                    Color = "#3f3f3f",
                    Decor = ScreenDesignFontDecor.Bold
                },
                Interaction = new ScreenDesignInteraction { InteractionType = InteractionType.ExitAllScreens }
            };
            titleBar.TitleLeftBtn1 = new ScreenDesignButton
            {
                Icon = SystemIcon.Sync.ToString(),
                Style = ScreenDesignFontStyle.DefaultTitleBarButtonStyle(),
                Interaction = new ScreenDesignInteraction { InteractionType = InteractionType.ForceSync }
            };

            // Both right slots get placeholders with an empty icon and an empty title, so
            // ScreenDesignButton.IsDisplayable returns false for them.
            titleBar.TitleRightBtn0 = ScreenDesignButton.DefaultTitleBarButton();
            titleBar.TitleRightBtn1 = ScreenDesignButton.DefaultTitleBarButton();

            return titleBar;
        }
    }

    [DataContract]
    public class DetailDesignControl : ScreenDesignControlBase
    {
        /// <summary>
        /// GetTitleBar picks controls by this value, so only a control typed titleBar can act as
        /// the screen's title bar.
        /// </summary>
        [DataMember(Name = "type")]
        public DetailDesignControlType Type { get; set; }

        [DataMember(Name = "dataSource")]
        public string DataSource { get; set; }

        [DataMember(Name = "label")]
        public ScreenDesignTranslationText Label { get; set; }

        [DataMember(Name = "labelStyle")]
        public ScreenDesignFontStyle LabelStyle { get; set; }

        [DataMember(Name = "displayIcon")]
        public string DisplayIcon { get; set; }

        [DataMember(Name = "bgColor")]
        public string BgColor { get; set; }

        [DataMember(Name = "format")]
        public string Format { get; set; }

        [DataMember(Name = "visibility")]
        public string Visibility { get; set; }

        [DataMember(Name = "rightBtn0")]
        public ScreenDesignButton RightBtn0 { get; set; }


        //Deprecated
        [DataMember(Name = "useGroupedStyle")]
        public bool DeprecatedUseGroupedStyle { get; set; }

        [DataMember(Name = "headerBackground")]
        public string DeprecatedHeaderBackground { get; set; }

        [DataMember(Name = "detailText")]
        public ScreenDesignTranslationText DeprecatedDetailText { get; set; }

        [DataMember(Name = "dsColumnBind")]
        public int? DeprecatedDSColumnBind { get; set; }

        [DataMember(Name = "interaction")]
        public ScreenDesignInteraction DeprecatedInteraction { get; set; }

        [DataMember(Name = "editForm")]
        public string DeprecatedEditForm { get; set; }
    }
}
