/*
 * Builds a full-screen camera page on a black background. It holds two full-size containers: a
 * capture view with a camera preview, a cancel button and a round shutter button, and a review
 * view with the taken image and retake and done buttons. Both are created together in one tree,
 * and this class attaches no handlers and sets no visibility. Every control is reached through a
 * name lookup in the accessors at the end, whose names the tree reuses through nameof.
 */
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Pages
{
    public class ImageCaptureVPage : VPage
    {
        /// <summary>
        /// The constructor reads NewRoot once. Each read of that property builds a whole new tree,
        /// so reading it again would produce a second, separate set of controls with the same
        /// names.
        /// </summary>
        public ImageCaptureVPage()
        {
            Add(NewRoot);
        }

        /// <summary>
        /// The root column centres its children on both axes and grows to fill the page.
        /// PreemptLayout is set to ChildrenRecurse for the whole tree.
        /// </summary>
        VLayout NewRoot => new VLayout
        {
            Flex =
            {
                Direction = FlexDirection.Column,
                AlignItems = FlexAlign.Center,
                Grow = 1,
                Justify = FlexAlign.Center,
                PreemptLayout = FlexPreempt.ChildrenRecurse
            },
            BgColor = "#000000",
            Children =
            {
                //CAPTURE
                new VLayout
                {
                    // The capture container has width and height 1 and runs as a column. Its three
                    // children are a top spacer, the camera preview and a bottom bar of height
                    // 0.2.
                    Name = nameof(ImageOverlayCaptureContainer),
                    Flex =
                    {
                        Width = 1,
                        Height = 1,
                        Direction = FlexDirection.Column,
                        AlignContent = FlexAlign.End
                    },
                    Children =
                    {
                        new VLayout
                        {
                            // This spacer grows to take leftover space but no more than 0.2. Below
                            // it, the preview's height is ScreenWidth / 3 * 4, a 4:3 portrait
                            // shape; for example, a 390-wide screen gives a height of 520.
                            Flex =
                            {
                                Width = 1,
                                MaxHeight = .2f,
                                Grow = 1,
                            }
                        },
                        new VImageCapture
                        {
                            Name = nameof(ImageCapture),
                            Flex =
                            {
                                Width = 1,
                                Height = AppConfig.DeviceInfo.ScreenWidth / 3 * 4,
                                Direction = FlexDirection.Column
                            }
                        },

                        new VLayout
                        {
                            Flex =
                            {
                                Width = 1,
                                Height = 0.2f,
                                Justify = FlexAlign.SpaceBetween,
                                AlignItems = FlexAlign.Center
                            },
                            Children =
                            {
                                new VLayout
                                {
                                    // In the bottom bar, the left group holding Cancel and an
                                    // empty right group both grow, with SpaceBetween between them.
                                    // The 80 by 80 shutter button, rounded into a circle by a 40
                                    // radius, therefore sits between the two groups rather than at
                                    // an edge.
                                    Flex =
                                    {
                                        Grow = 1,
                                        AlignItems = FlexAlign.Center
                                    },
                                    Children =
                                    {
                                        new VButton
                                        {
                                            // The cancel button's black background matches the
                                            // black page, so only its caption stands out.
                                            Name = nameof(CancelBtn),
                                            Text = VirtualUI.T.Cancel,
                                            BgColor = "#000000"
                                        }
                                    }
                                },

                                new VButton
                                {
                                    Flex =
                                    {
                                        Width = 80,
                                        Height = 80
                                    },
                                    CornerRadius = CornerRadius.All(40),
                                    Name = nameof(CaptureBtn),
                                    BgColor = "#FFFFFF"
                                },

                                new VLayout
                                {
                                    Flex =
                                    {
                                        Grow = 1
                                    }
                                }
                            }
                        },
                    }
                },

                //DISPLAY
                new VLayout
                {
                    Name = nameof(ImageOverlayDisplayContainer),
                    Flex =
                    {
                        Width = 1,
                        Height = 1,
                        Direction = FlexDirection.Column,
                        AlignContent = FlexAlign.End
                    },
                    Children =
                    {
                        new VLayout
                        {
                            // The review container mirrors the capture one. It has the same spacer
                            // rule, then the image at full width with no fixed height, then a bar
                            // of height 0.2.
                            Flex =
                            {
                                Width = 1,
                                Grow = 1,
                                MaxHeight = .2f,
                            }
                        },
                        new VImage
                        {
                            Name = nameof(ImageDisplay),
                            Flex =
                            {
                                Width = 1,
                                Direction = FlexDirection.Column
                            }
                        },

                        new VLayout
                        {
                            Flex =
                            {
                                Width = 1,
                                Height = 0.2f,
                                Justify = FlexAlign.SpaceBetween
                            },
                            Children =
                            {
                                new VButton
                                {
                                    // With only two buttons and SpaceBetween, Retake sits at the
                                    // left end of the bar and Done at the right end.
                                    Name = nameof(RetakeBtn),
                                    Text = VirtualUI.T.Retake,
                                    BgColor = "#000000",
                                },
                                new VButton
                                {
                                    Name = nameof(DoneBtn),
                                    Text = VirtualUI.T.Done,
                                    BgColor = "#000000"
                                }
                            }
                        }
                    }
                }
            }
        };

        /// <summary>
        /// Each accessor looks up the name the tree assigned through the same nameof, so a property
        /// and the control it finds stay matched when either is renamed.
        /// </summary>
        public VLayout ImageOverlayCaptureContainer => Find<VLayout>(nameof(ImageOverlayCaptureContainer));
        public VLayout ImageOverlayDisplayContainer => Find<VLayout>(nameof(ImageOverlayDisplayContainer));
        public VImageCapture ImageCapture => Find<VImageCapture>(nameof(ImageCapture));
        public VImage ImageDisplay => Find<VImage>(nameof(ImageDisplay));
        public VButton CaptureBtn => Find<VButton>(nameof(CaptureBtn));
        public VButton CancelBtn => Find<VButton>(nameof(CancelBtn));
        public VButton DoneBtn => Find<VButton>(nameof(DoneBtn));
        public VButton RetakeBtn => Find<VButton>(nameof(RetakeBtn));
    }
}
