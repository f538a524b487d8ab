/*
 * Builds a navigation bar as a column with two parts. The first is a row holding the left buttons,
 * a title area and the right buttons. The second is a grey sync banner that appears only while the
 * sync message has text. Children are named with nameof so that the accessors at the end, which
 * search the tree by name on every read, find them by the same strings. The background colors come
 * from the current title colors through BgColorsFn.
 */
using Synotec.Common.Utils;

namespace Synotec.Mobile.UI
{
    public partial class VNavBar : VLayout
    {
        /// <summary>
        /// Starts as a one-element array holding null.
        /// </summary>
        private string[] _BgColors = new string[1];
        public string[] BgColors
        {
            // BgColorsFn takes precedence. While it returns non-null, a value assigned through the
            // setter is stored but not returned.
            get => BgColorsFn?.Invoke() ?? _BgColors;
            set => this.AssignAndSet(ref _BgColors, value);
        }
        public System.Func<string[]> BgColorsFn { get; set; }

        public VNavBar()
        {
            Name = "NavBar";
            // Excluded children are skipped by the parent's ChildrenToNative, so no native view is
            // built for the bar when AppConfig.WebForm is set.
            Excluded = AppConfig.WebForm != null;
            // The three colors are read from AppConfig again on every access, so a theme change
            // shows up on the next read.
            BgColorsFn = () => new string[]
            {
                AppConfig.CurrentTitleColor1,
                AppConfig.CurrentTitleColor2,
                AppConfig.CurrentTitleColor3,
            };
            // The bar is 40 tall plus 25 for the sync banner, which gives 65 while the sync
            // message has text and 40 otherwise. The title area's fixed height of 40 matches the
            // base height.
            Flex = new FlexSettings
            {
                HeightFn = () => SyncMessage.Text.HasValue() ? 65 : 40,
                Width = 1.0f,
                Shrink = 0,
                AlignItems = FlexAlign.Center,
                PreemptLayout = FlexPreempt.ChildrenRecurse,
                Direction = FlexDirection.Column
            };
            // The first child is the unnamed button row and the second is the sync banner. The
            // bar's column direction stacks them vertically.
            AddRange(new System.Collections.Generic.List<VLayout>()
            {
                new VLayout
                {
                    // main nav bar
                    Children =
                    {
                        // left buttons
                        new VLayout
                        {
                            // The left and right groups each take half the width. The title's
                            // MaxWidth fraction caps the middle area at 0.6 on wide devices and
                            // 0.4 otherwise, and Shrink 0 keeps it from being squeezed.
                            Name = nameof(NavLeftButtons),
                            Flex =
                            {
                                Width = .5f,
                                Justify = FlexAlign.Start,
                                AlignItems = FlexAlign.Center,
                                Margin = FlexExtensions.Left(8),
                            },
                            // icon button goes here
                            Children =
                            {
                                new VButton
                                {
                                    // An empty slot collapses, because the button's minimum width
                                    // is its icon size only when it has an icon and 0 otherwise.
                                    Name = nameof(LeftBtn0),
                                    Size = Size.NavBar,
                                    Flex = {
                                        Margin = FlexExtensions.Right(5),
                                        MinWidthFn = () => LeftBtn0.Icon.HasValue() ? LeftBtn0.IconSize : 0
                                    }
                                },
                                new VButton
                                {
                                    Name = nameof(LeftBtn1),
                                    Size = Size.NavBar,
                                    Flex = {
                                        Margin = FlexExtensions.Right(5),
                                        MinWidthFn = () => LeftBtn1.Icon.HasValue() ? LeftBtn1.IconSize : 0
                                    }
                                }
                            }
                        },
                        // title label
                        new VLayout
                        {
                            Flex =
                            {
                                Height = 40,
                                Margin = FlexExtensions.LeftRight(10),
                                MaxWidth = VirtualUI.D.IsWide ? 0.6f : 0.4f,
                                Padding = FlexExtensions.TopBottom(1),
                                Justify = FlexAlign.Center,
                                AlignItems = FlexAlign.Center,
                                Shrink = 0,
                            },
                            Children =
                            {
                                new VLabel
                                {
                                    // This label's name is the string Title, which the Title
                                    // accessor looks up. The image beside it starts hidden,
                                    // leaving the label as the visible title.
                                    Name = nameof(Title),
                                    FontSize = AppConfig.Styles.FontSize_L,
                                    FontStyle = FontStyle.Bold,
                                    FontColorFn = (VControl v) => AppConfig.CurrentTitleTextColor,
                                    MaxLines = 1,
                                },
                                new VImage
                                {
                                    Name = nameof(TitleImage),
                                    Flex = { Height = 0.95f },
                                    Visible = false
                                }
                            }
                        },
                        // right buttons
                        new VLayout
                        {
                            Name = nameof(NavRightButtons),
                            Flex =
                            {
                                Width = .5f,
                                Justify = FlexAlign.End,
                                AlignItems = FlexAlign.Center,
                                Margin = FlexExtensions.Right(8)
                            },
                            // icon button goes here
                            Children =
                            {
                                new VButton
                                {
                                    // The right buttons mirror the left ones, with their 5 margin
                                    // on the left side.
                                    Name = nameof(RightBtn0),
                                    Size = Size.NavBar,
                                    Flex = {
                                        Margin = FlexExtensions.Left(5),
                                        MinWidthFn = () => RightBtn0.Icon.HasValue() ? RightBtn0.IconSize : 0
                                    }
                                },
                                new VButton
                                {
                                    Name = nameof(RightBtn1),
                                    Size = Size.NavBar,
                                    Flex = {
                                        Margin = FlexExtensions.Left(5),
                                        MinWidthFn = () => RightBtn1.Icon.HasValue() ? RightBtn1.IconSize : 0
                                    }
                                }
                            }
                        },
                    }
                },
                // Sync status banner
                new VLayout
                {
                    Name = nameof(SyncStatusBanner),
                    BgColor = "#808080",
                    VisibleFn = (VVisualElement v) => this.SyncMessage.Text.HasValue(),
                    Flex = {
                        Width = 1.0f,
                        Height = 25,
                        AlignSelf = FlexAlign.End,
                    },
                    Children = {
                        new VLabel
                        {
                            // The banner around this label is visible only while this text has a
                            // value. That matches HeightFn, so the banner's 25 fills the extra
                            // height.
                            Name = nameof(SyncMessage),
                            FontColor = "#FFFFFF",
                            FontStyle = FontStyle.Bold,
                            TextAlign = Align.Middle,
                            Flex = { Width = 1.0f }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Each string literal must equal the nameof value used when its child was built. Renaming
        /// only one side breaks the lookup.
        /// </summary>
        public VLayout NavLeftButtons => Find<VLayout>("NavLeftButtons");
        public VLayout NavRightButtons => Find<VLayout>("NavRightButtons");
        public VLayout SyncStatusBanner => Find<VLayout>("SyncStatusBanner");
        public VLabel SyncMessage => Find<VLabel>("SyncMessage");
        public VLabel Title => Find<VLabel>("Title");
        public VImage TitleImage => Find<VImage>("TitleImage");
        public VButton LeftBtn0 => Find<VButton>("LeftBtn0");
        public VButton LeftBtn1 => Find<VButton>("LeftBtn1");
        public VButton RightBtn0 => Find<VButton>("RightBtn0");
        public VButton RightBtn1 => Find<VButton>("RightBtn1");
    }
}
