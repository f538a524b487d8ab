/*
 * Builds the settings screen as one scrolling column: a details card of caption/value rows with
 * two password boxes, a change-password button, and an options card with labelled checkboxes, a
 * language picker and an upload status line. Sync, log-out and recording controls follow, with the
 * app version among them. The constructor adds the tree to the base page once, and afterwards
 * every public property finds its element by name, so each element's Name or constructor string
 * must stay equal to its accessor's nameof. Most texts are given as delegates such as TextFn,
 * while a few values, like the log-out colour, are fixed when the tree is built.
 */
using Synotec.Common.ServiceModel;
using Screens = Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.UI;
using System.Linq;
namespace Synotec.Mobile.Pages
{
    /// <summary>
    /// Declares no fields: the page's elements live only in the tree passed to Add, and the
    /// accessors below are the way back into that tree.
    /// </summary>
    public class SettingsVPage : VPage
    {
        /// <summary>
        /// Reads NewRoot exactly once, so the whole tree is built at construction time, including
        /// the colour choices evaluated in its initializers.
        /// </summary>
        public SettingsVPage()
        {
            Add(NewRoot);
        }
        /// <summary>
        /// This is expression-bodied, so every read constructs a separate tree, and two reads would
        /// yield two unrelated copies. The outer VScrollLayout wraps a single VLayout that holds
        /// everything else.
        /// </summary>
        VScrollLayout NewRoot => new VScrollLayout {
            Flex = {
                Direction = FlexDirection.Column,
                Grow = 1,
            },
            Children = {
                new VLayout {
                    // This column centers its children, so the two headers use AlignSelf = Start
                    // to sit at the start edge instead.
                    Flex = {
                        Direction = FlexDirection.Column,
                        Margin = VirtualUI.S.ScreenMargin,
                        AlignItems = FlexAlign.Center,
                    },
                    Children = {
                        new VLabel {
                            // Header for the details card; TextFn is a delegate, so the caption is
                            // taken from VirtualUI.T whenever the framework evaluates it rather
                            // than being fixed here.
                            Name = nameof(YourDetailsHeader),
                            FontSize = VirtualUI.S.FontSize_L,
                            FontStyle = FontStyle.Bold,
                            TextFn = v => VirtualUI.T.YourDetails,
                            Flex = {
                                Margin = new FlexSpacing(0,10,10,0),
                                AlignSelf = FlexAlign.Start,
                            }
                        },
                        new VLayout {
                            Name = nameof(DetailsLayout),
                            CornerRadius = VirtualUI.S.CornersAll,
                            BgColor = "#FFFFFF",
                            Flex = {
                                Padding = FlexExtensions.All(10),
                                Wrap = FlexWrap.Wrap,
                                AlignContent = FlexAlign.SpaceBetween,
                            },
                            Children = {
                                new VLabel("CompanyLabel") {
                                    // DetailsLayout's children come in caption/value pairs, all
                                    // with Width 0.5f, and the card wraps its children, so the
                                    // order of this list decides which value sits next to which
                                    // caption. Each string passed to a constructor matches the key
                                    // its accessor looks up, for example "Company" and
                                    // nameof(Company).
                                    FontSize = VirtualUI.S.FontSize_SM,
                                    TextFn = v => VirtualUI.T.Company,
                                    FontStyle = FontStyle.Bold,
                                    Flex = {
                                        Width = 0.5f,
                                        Margin = new FlexSpacing(0.0f , 16.0f , 0.0f, 8.0f)
                                    },
                                },
                                new VLabel("Company") {
                                    FontSize = VirtualUI.S.FontSize_SM,
                                    TextFn = v => AppConfig.Provider.Name,
                                    Flex = {
                                        Width = 0.5f,
                                        Margin = new FlexSpacing(0.0f ,16.0f ,0.0f ,8.0f)
                                    },
                                },
                                new VLabel("FirstNameLabel") {
                                    FontSize = VirtualUI.S.FontSize_SM,
                                    TextFn = v => VirtualUI.T.FirstName,
                                    FontStyle = FontStyle.Bold,
                                    Flex = {
                                        Width = 0.5f,
                                        Margin = FlexExtensions.TopBottom(8),
                                    },
                                },
                                new VLabel("FirstName") {
                                    FontSize = VirtualUI.S.FontSize_SM,
                                    Flex = {
                                        Width = 0.5f,
                                        Margin = FlexExtensions.TopBottom(8),
                                    },
                                },
                                new VLabel("LastNameLabel") {
                                    FontSize = VirtualUI.S.FontSize_SM,
                                    TextFn = v => VirtualUI.T.LastName,
                                    FontStyle = FontStyle.Bold,
                                    Flex = {
                                        Width = 0.5f,
                                        Margin = FlexExtensions.TopBottom(8),
                                    },
                                },
                                new VLabel("LastName") {
                                    FontSize = VirtualUI.S.FontSize_SM,
                                    Flex = {
                                        Width = 0.5f,
                                        Margin = FlexExtensions.TopBottom(8),
                                    },
                                },
                                new VLabel("LoginIdLabel") {
                                    FontSize = VirtualUI.S.FontSize_SM,
                                    TextFn = v => VirtualUI.T.LoginId,
                                    FontStyle = FontStyle.Bold,
                                    Flex = {
                                        Width = 0.5f,
                                        Margin = FlexExtensions.TopBottom(8),
                                    },
                                },
                                new VLabel("LoginId") {
                                    FontSize = VirtualUI.S.FontSize_SM,
                                    Flex = {
                                        Width = 0.5f,
                                        Margin = FlexExtensions.TopBottom(8),
                                    },
                                },
                                new VLabel("NewPasswordLabel") {
                                    FontSize = VirtualUI.S.FontSize_SM,
                                    TextFn = v => VirtualUI.T.NewPassword,
                                    FontStyle = FontStyle.Bold,
                                    Flex = {
                                        Width = 0.5f,
                                        Margin = FlexExtensions.Top(8),
                                    },
                                },
                                new VPasswordBox("NewPassword") {
                                    FontSize = VirtualUI.S.FontSize_SM,
                                    PlaceholderFn = v => VirtualUI.T.Password,
                                    Flex = {
                                        Width = 0.5f,
                                        Padding = FlexExtensions.AllButLeft(4,0),
                                    },
                                },
                                new VLabel("ConfirmPasswordLabel") {
                                    FontSize = VirtualUI.S.FontSize_SM,
                                    Flex = {
                                        Width = 0.5f,
                                    },
                                },
                                new VPasswordBox("ConfirmPassword") {
                                    FontSize = VirtualUI.S.FontSize_SM,
                                    PlaceholderFn = v => VirtualUI.T.ConfirmPassword,
                                    Flex = {
                                        Width = 0.5f,
                                        Padding = FlexExtensions.AllButLeft(4,0),
                                    },
                                },
                            }
                        },
                        new VButton {
                            Name = nameof(ChangePasswordBtn),
                            TextFn = v => VirtualUI.T.ChangePassword,
                            FontColor = "#FFFFFF",
                            BgColor = VirtualUI.S.Color_DefaultBtnBg,
                            Size = Size.Large,
                            Flex = {
                                Margin = FlexExtensions.TopBottom(30),
                                MinWidth = 200,
                            },
                        },
                        new VLabel {
                            Name = nameof(OptionsHeader),
                            TextFn = v => VirtualUI.T.Options,
                            FontSize = VirtualUI.S.FontSize_L,
                            FontStyle = FontStyle.Bold,
                            Flex = {
                                Margin = new FlexSpacing(0,10,10,0),
                                AlignSelf = FlexAlign.Start,
                            }
                        },
                        new VLayout {
                            Name = nameof(OptionsLayout),
                            CornerRadius = VirtualUI.S.CornersAll,
                            BgColor = "#FFFFFF",
                            Flex = {
                                Direction = FlexDirection.Column,
                                Padding = FlexExtensions.All(10),
                                Grow = 1,
                            },
                            Children = {
                                new VLayout {
                                    // The three checkbox rows share one shape, which the language
                                    // row also uses: a full-width row (Width 1f) whose growing
                                    // label pushes the control to the end, with a bottom margin of
                                    // 8 between rows.
                                    Name = nameof(ShowScrollbarsLayout),
                                    Flex = {
                                        Width = 1f,
                                        AlignItems = FlexAlign.Center,
                                        Margin = FlexExtensions.Bottom(8),
                                    },
                                    Children = {
                                        new VLabel(nameof(ShowScrollbarsLabel)) {
                                            // Grow = 1 lets the caption take the row's spare
                                            // width.
                                            FontSize = VirtualUI.S.FontSize_SM,
                                            TextFn = v => VirtualUI.T.ShowScrollbars,
                                            FontStyle = FontStyle.Bold,
                                            Flex = {
                                                Grow = 1,
                                            },
                                        },
                                        new VCheckBox(nameof(ShowScrollbars)),
                                    }
                                },
                                new VLayout {
                                    Name = nameof(BasicCameraLayout),
                                    Flex = {
                                        Width = 1f,
                                        AlignItems = FlexAlign.Center,
                                        Margin = FlexExtensions.Bottom(8),
                                    },
                                    Children = {
                                        new VLabel(nameof(BasicCameraLabel)) {
                                            // Same pattern as ShowScrollbarsLabel; passing the
                                            // name through nameof keeps it tied to its accessor.
                                            FontSize = VirtualUI.S.FontSize_SM,
                                            TextFn = v => VirtualUI.T.BasicCamera,
                                            FontStyle = FontStyle.Bold,
                                            Flex = {
                                                Grow = 1,
                                            },
                                        },
                                        new VCheckBox(nameof(BasicCamera)),
                                    }
                                },
                                new VLayout {
                                    Name = nameof(RememberAnswersLayout),
                                    Flex = {
                                        Width = 1f,
                                        AlignItems = FlexAlign.Center,
                                        Margin = FlexExtensions.Bottom(8),
                                    },
                                    Children = {
                                        new VLabel(nameof(RememberAnswersLabel)) {
                                            // Third option row, built the same way as the other
                                            // checkbox rows.
                                            FontSize = VirtualUI.S.FontSize_SM,
                                            TextFn = v => VirtualUI.T.RememberAnswers,
                                            FontStyle = FontStyle.Bold,
                                            Flex = {
                                                Grow = 1,
                                            },
                                        },
                                        new VCheckBox(nameof(RememberAnswers)),
                                    }
                                },
                                new VLayout {
                                    Name = nameof(LanguagePickerLayout),
                                    Flex = {
                                        Width = 1f,
                                        AlignItems = FlexAlign.Center,
                                        Margin = FlexExtensions.Bottom(8),
                                    },
                                    Children = {
                                        new VLabel(nameof(LanguagePickerLabel)) {
                                            // Unlike the other option captions, this one sets no
                                            // FontSize, so it uses VLabel's default.
                                            TextFn = v => VirtualUI.T.Language,
                                            FontStyle = FontStyle.Bold,
                                            Flex = {
                                                Grow = 1,
                                            },
                                        },
                                        new VPicker(nameof(LanguagePicker)) {
                                            Flex = new FlexSettings(120, minHeight:44),
                                        }
                                    }
                                },
                                new VLabel(nameof(UploadStatus)) {
                                    FontSize = VirtualUI.S.FontSize_S,
                                    TextAlign = Align.Middle,
                                },
                            }
                        },
                        new VButton {
                            Name = nameof(ForceSyncBtn),
                            Icon = Screens.SystemIcon.Sync.ToString(),
                            IconTint = "#FFFFFF",
                            TextFn = v => VirtualUI.T.CheckForUpdates,
                            FontColor = "#FFFFFF",
                            BgColor = VirtualUI.S.Color_DefaultBtnBg,
                            Size = Size.Large,
                            Flex = {
                                Margin = FlexExtensions.Top(30),
                                MinWidth = 150,
                            },
                        },
                        new VButton {
                            Name = nameof(LogOutBtn),
                            TextFn = v => VirtualUI.T.LogOut,
                            FontColor = "#FFFFFF",
                            BgColor = VirtualUI.S.Color_LogOutBtnBg.HasValue()
                                ? VirtualUI.S.Color_LogOutBtnBg
                                : VirtualUI.S.Color_RedBtnBg,
                            Size = Size.Large,
                            Flex = {
                                Margin = FlexExtensions.TopBottom(30),
                                MinWidth = 150,
                            },
                        },
                        new VLabel {
                            Name = nameof(AppVersionLabel),
                            TextFn = v => AppConfig.DeviceInfo == null
                                ? "v" + AppConfig.AppVersion
                                : "v" + AppConfig.FullAppVersion,
                            FontStyle = FontStyle.Italic,
                            FontSize = VirtualUI.S.FontSize_S,
                            TextAlign = Align.Right,
                            Flex = {
                                Margin = FlexExtensions.All(10)
                            }
                        },
                        new VTextBox {
                            Name = nameof(AppRecordingName),
                            FontSize = VirtualUI.S.FontSize_S,
                            PlaceholderFn = v => VirtualUI.T.RecordingName,
                            VisibleFn = o => AppConfig.Recorder == null,
                            Flex = {
                                Margin = FlexExtensions.All(10),
                                Width = 250,
                            },
                        },
                        new VButton {
                            Name = nameof(AppRecordingBtn),
                            TextFn = o => AppConfig.Recorder == null ? "Start Recording" : "Stop Recording",
                            BgColorFn = o => AppConfig.Recorder == null ? VirtualUI.S.Color_GreenBtnBg : VirtualUI.S.Color_RedBtnBg,
                            FontColor = "#FFFFFF",
                            Size = Size.Small,
                            Flex = {
                                Margin = new FlexSpacing(0, 30, 0, 10),
                                MinWidth = 150,
                            },
                        },
                    }
                },
            }
        };
        /// <summary>
        /// Each accessor is expression-bodied and calls Find on every read, so no element reference
        /// is cached; the name it passes is the nameof of the property itself.
        /// </summary>
        public VLabel YourDetailsHeader => Find<VLabel>(nameof(YourDetailsHeader));
        /// <summary>
        /// The details card, whose Wrap setting and child order lay out the caption/value grid.
        /// </summary>
        public VLayout DetailsLayout => Find<VLayout>(nameof(DetailsLayout));
        public VLabel CompanyLabel => Find<VLabel>(nameof(CompanyLabel));
        /// <summary>
        /// Its TextFn reads AppConfig.Provider.Name, so the company shown follows the configuration
        /// whenever the text is evaluated.
        /// </summary>
        public VLabel Company => Find<VLabel>(nameof(Company));
        public VLabel FirstNameLabel => Find<VLabel>(nameof(FirstNameLabel));
        /// <summary>
        /// FirstName, LastName and LoginId have no TextFn in the tree, so this page supplies no
        /// text for them.
        /// </summary>
        public VLabel FirstName => Find<VLabel>(nameof(FirstName));
        public VLabel LastNameLabel => Find<VLabel>(nameof(LastNameLabel));
        public VLabel LastName => Find<VLabel>(nameof(LastName));
        public VLabel LoginIdLabel => Find<VLabel>(nameof(LoginIdLabel));
        public VLabel LoginId => Find<VLabel>(nameof(LoginId));
        /// <summary>
        /// NewPasswordLabel has only a top margin, where the earlier captions have margins of 8 at
        /// top and bottom.
        /// </summary>
        public VLabel NewPasswordLabel => Find<VLabel>(nameof(NewPasswordLabel));
        /// <summary>
        /// Created in the tree as a VPasswordBox whose placeholder comes from VirtualUI.T.Password.
        /// </summary>
        public VTextBox NewPassword => Find<VTextBox>(nameof(NewPassword));
        /// <summary>
        /// This caption has no TextFn and no bold style, so this page gives the confirm row no
        /// caption text.
        /// </summary>
        public VLabel ConfirmPasswordLabel => Find<VLabel>(nameof(ConfirmPasswordLabel));
        /// <summary>
        /// Second password box, with its placeholder from VirtualUI.T.ConfirmPassword.
        /// </summary>
        public VTextBox ConfirmPassword => Find<VTextBox>(nameof(ConfirmPassword));
        /// <summary>
        /// A large button with white text on Color_DefaultBtnBg, a MinWidth of 200 and margins of
        /// 30 above and below, placed between the details and options cards.
        /// </summary>
        public VButton ChangePasswordBtn => Find<VButton>(nameof(ChangePasswordBtn));
        /// <summary>
        /// Second header, styled like YourDetailsHeader and aligned to the start edge.
        /// </summary>
        public VLabel OptionsHeader => Find<VLabel>(nameof(OptionsHeader));
        /// <summary>
        /// The options card stacks its rows in a column and has Grow = 1, so it takes any spare
        /// height in its parent column.
        /// </summary>
        public VLayout OptionsLayout => Find<VLayout>(nameof(OptionsLayout));
        public VLayout ShowScrollbarsLayout => Find<VLayout>(nameof(ShowScrollbarsLayout));
        public VLabel ShowScrollbarsLabel => Find<VLabel>(nameof(ShowScrollbarsLabel));
        /// <summary>
        /// The checkbox is created with nameof(ShowScrollbars), so this lookup finds it; no checked
        /// state is set in the tree.
        /// </summary>
        public VCheckBox ShowScrollbars => Find<VCheckBox>(nameof(ShowScrollbars));
        public VLayout BasicCameraLayout => Find<VLayout>(nameof(BasicCameraLayout));
        public VLabel BasicCameraLabel => Find<VLabel>(nameof(BasicCameraLabel));
        /// <summary>
        /// Checkbox of the BasicCamera row; like the others, it starts with no value set in the
        /// tree.
        /// </summary>
        public VCheckBox BasicCamera => Find<VCheckBox>(nameof(BasicCamera));
        public VLayout RememberAnswersLayout => Find<VLayout>(nameof(RememberAnswersLayout));
        public VLabel RememberAnswersLabel => Find<VLabel>(nameof(RememberAnswersLabel));
        /// <summary>
        /// Checkbox of the RememberAnswers row, the last of the three checkbox rows.
        /// </summary>
        public VCheckBox RememberAnswers => Find<VCheckBox>(nameof(RememberAnswers));
        /// <summary>
        /// The language row gives the picker a fixed size and lets the caption grow.
        /// </summary>
        public VLayout LanguagePickerLayout => Find<VLayout>(nameof(LanguagePickerLayout));
        public VLabel LanguagePickerLabel => Find<VLabel>(nameof(LanguagePickerLabel));
        /// <summary>
        /// Sized by FlexSettings(120, minHeight: 44) instead of a Flex initializer; this page adds
        /// no items to it.
        /// </summary>
        public VPicker LanguagePicker => Find<VPicker>(nameof(LanguagePicker));
        /// <summary>
        /// A small centered label at the bottom of the options card, with no text set here.
        /// </summary>
        public VLabel UploadStatus => Find<VLabel>(nameof(UploadStatus));
        /// <summary>
        /// ForceSyncBtn, LogOutBtn and AppRecordingBtn are the only accessors here marked
        /// [IgnoreEvents]. The button this one finds shows the Sync system icon tinted white beside
        /// VirtualUI.T.CheckForUpdates, with a margin of 30 above it.
        /// </summary>
        [IgnoreEvents]
        public VButton ForceSyncBtn => Find<VButton>(nameof(ForceSyncBtn));
        /// <summary>
        /// Its background is chosen once, while the tree is built: Color_LogOutBtnBg when
        /// HasValue() is true for it, otherwise Color_RedBtnBg. Being a plain value and not a Fn,
        /// it does not change if the styles change later.
        /// </summary>
        [IgnoreEvents]
        public VButton LogOutBtn => Find<VButton>(nameof(LogOutBtn));
        /// <summary>
        /// TextFn prefixes "v" and uses AppConfig.AppVersion while DeviceInfo is null, otherwise
        /// FullAppVersion, so the fuller string appears only once device info exists.
        /// </summary>
        public VLabel AppVersionLabel => Find<VLabel>(nameof(AppVersionLabel));
        /// <summary>
        /// VisibleFn shows this name box only while AppConfig.Recorder is null; once a recorder
        /// exists, the box is hidden.
        /// </summary>
        public VTextBox AppRecordingName => Find<VTextBox>(nameof(AppRecordingName));
        /// <summary>
        /// Text and colour follow the same null test: with no Recorder the button reads "Start
        /// Recording" on Color_GreenBtnBg, otherwise "Stop Recording" on Color_RedBtnBg. Both are
        /// delegates, so the button flips once Recorder changes and the framework re-evaluates
        /// them.
        /// </summary>
        [IgnoreEvents]
        public VButton AppRecordingBtn => Find<VButton>(nameof(AppRecordingBtn));
    }
}
