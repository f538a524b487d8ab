/*
 * Builds the video field's capture, choose and play buttons on top of the binary-field base. The
 * base has already placed an action row holding the clear button in the header. CreateLayout
 * either appends the three buttons to that row with short captions, or stacks them in the widget
 * body with longer video captions. The accessors find the buttons by name, so they return nothing
 * useful before CreateLayout has run.
 */
using System.Collections.Generic;
using Synotec.Service.Dto;
using Synotec.Mobile.Services;
using Synotec.Mobile.UI;
using ServiceStack;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class VideoVWidget : BinaryVWidget
    {
        /// <summary>
        /// Each accessor shares its nameof with the Name of the button it finds, so a rename
        /// changes both together.
        /// </summary>
        public VButton CaptureBtn => Find<VButton>(nameof(CaptureBtn));
        public VButton ChooseBtn => Find<VButton>(nameof(ChooseBtn));
        public VButton PlayBtn => Find<VButton>(nameof(PlayBtn));

        /// <summary>
        /// Call once per widget, because a repeat call adds another three buttons with the same
        /// names. Colours are the same in both branches: red capture, default choose and green
        /// play.
        /// </summary>
        public void CreateLayout(bool isHorizontal)
        {
            if (isHorizontal)
            {
                // In the horizontal form the buttons are appended after the clear button in the
                // action row, in the order capture, choose, play, with the same AllButRight
                // margins.
                ActionLayout.AddRange(new List<VVisualElement>
                {
                    new VButton
                    {
                        Name = nameof(CaptureBtn),
                        Text = VirtualUI.T.Capture,
                        Flex =
                        {
                            Margin = FlexExtensions.AllButRight(5)
                        },
                        BgColor = VirtualUI.S.Color_RedBtnBg
                    },
                    new VButton
                    {
                        Name = nameof(ChooseBtn),
                        Text = VirtualUI.T.Choose,
                        Flex =
                        {
                            Margin = FlexExtensions.AllButRight(5)
                        },
                        BgColor = VirtualUI.S.Color_DefaultBtnBg
                    }, new VButton
                    {
                        Name = nameof(PlayBtn),
                        Text = VirtualUI.T.Play,
                        Flex =
                        {
                            Margin = FlexExtensions.AllButRight(5)
                        },
                        BgColor = VirtualUI.S.Color_GreenBtnBg
                    }
                });
            }
            else
            {
                // In the vertical form the buttons go into the body below the header with full
                // margins and the longer captions. Their names and colours are unchanged.
                Add(new VButton
                {
                    Name = nameof(CaptureBtn),
                    Text = VirtualUI.T.CaptureVideo,
                    Flex =
                    {
                        Margin = FlexExtensions.All(5)
                    },
                    BgColor = VirtualUI.S.Color_RedBtnBg
                }, new VButton
                {
                    Name = nameof(ChooseBtn),
                    Text = VirtualUI.T.ChooseVideo,
                    Flex =
                    {
                        Margin = FlexExtensions.All(5)
                    },
                    BgColor = VirtualUI.S.Color_DefaultBtnBg
                }, new VButton
                {
                    Name = nameof(PlayBtn),
                    Text = VirtualUI.T.PlayVideo,
                    Flex =
                    {
                        Margin = FlexExtensions.All(5)
                    },
                    BgColor = VirtualUI.S.Color_GreenBtnBg
                });
            }
        }
    }
}
