/*
 * Builds the audio field's capture, choose and play buttons on top of the binary-field base. The
 * base constructor has already put an action row holding the clear button into the header.
 * CreateLayout then either appends the three buttons to that row with short captions, or stacks
 * them in the widget body with longer captions. The accessors find the buttons by name, so they
 * have nothing to find until CreateLayout runs.
 */
using System.Collections.Generic;
using Synotec.Service.Dto;
using Synotec.Mobile.Services;
using Synotec.Mobile.UI;
using ServiceStack;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class AudioVWidget : BinaryVWidget
    {
        /// <summary>
        /// Each accessor and the Name it looks up come from one nameof, so renaming the property
        /// also renames the button created below and the lookup stays in step.
        /// </summary>
        public VButton CaptureBtn => Find<VButton>(nameof(CaptureBtn));
        public VButton ChooseBtn => Find<VButton>(nameof(ChooseBtn));
        public VButton PlayBtn => Find<VButton>(nameof(PlayBtn));

        /// <summary>
        /// Call once per widget, because a second call adds another set of buttons carrying the
        /// same names. Colours match in both branches: red for capture, default for choose and
        /// green for play.
        /// </summary>
        public void CreateLayout(bool isHorizontal)
        {
            if (isHorizontal)
            {
                // These are appended after the clear button already in the action row, in the
                // order capture, choose, play. Each uses the same AllButRight margin as the clear
                // button.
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
                // The vertical form keeps the same names and colours but uses full margins and the
                // longer captions, and places the buttons in the widget body below the header.
                Add(new VButton
                {
                    Name = nameof(CaptureBtn),
                    Text = VirtualUI.T.CaptureAudio,
                    Flex =
                    {
                        Margin = FlexExtensions.All(5)
                    },
                    BgColor = VirtualUI.S.Color_RedBtnBg
                }, new VButton
                {
                    Name = nameof(ChooseBtn),
                    Text = VirtualUI.T.ChooseSound,
                    Flex =
                    {
                        Margin = FlexExtensions.All(5)
                    },
                    BgColor = VirtualUI.S.Color_DefaultBtnBg
                }, new VButton
                {
                    Name = nameof(PlayBtn),
                    Text = VirtualUI.T.PlayAudio,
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
