/*
 * Builds the OCR field: capture and choose buttons plus a multi-line text box, on top of the
 * binary-field base. CreateLayout puts the buttons either in the header's action row after the
 * clear button or in a centred column in the body. In both cases it then appends the text box to
 * the body. All three controls are found by name, so none exists until CreateLayout runs.
 */
using System.Collections.Generic;
using Synotec.Service.Dto;
using Synotec.Mobile.Services;
using Synotec.Mobile.UI;
using ServiceStack;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class OCRVWidget : BinaryVWidget
    {
        public VButton CaptureBtn => Find<VButton>(nameof(CaptureBtn));
        public VButton ChooseBtn => Find<VButton>(nameof(ChooseBtn));
        public VTextBox Text => Find<VTextBox>(nameof(Text));

        /// <summary>
        /// Call once, because each call adds another set of controls with the same names, including
        /// a second text box.
        /// </summary>
        public void CreateLayout(bool isHorizontal)
        {
            if (isHorizontal)
            {
                // In the horizontal form the two buttons are appended to the action row after the
                // clear button, red for capture and default for choose, with the same AllButRight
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
                    }
                });
            }
            else
            {
                // The vertical form wraps the two buttons in an unnamed column that centres its
                // items, so the buttons stack and centre in the body. This wrapper has no
                // accessor.
                Add(new VLayout
                {
                    Flex =
                    {
                        Direction = FlexDirection.Column,
                        AlignItems = FlexAlign.Center,
                    },
                    Children =
                    {
                        new VButton
                        {
                            Name = nameof(CaptureBtn),
                            Text = VirtualUI.T.CaptureImage,
                            Flex =
                            {
                                Margin = FlexExtensions.All(5)
                            },
                            BgColor = VirtualUI.S.Color_RedBtnBg
                        },
                        new VButton
                        {
                            Name = nameof(ChooseBtn),
                            Text = VirtualUI.T.ChooseImage,
                            Flex =
                            {
                                Margin = FlexExtensions.All(5)
                            },
                            BgColor = VirtualUI.S.Color_DefaultBtnBg
                        }
                    }
                });
            }

            // The text box is added after either branch, so it always ends up last in the body. It
            // has Width 1 and MaxLines 25.
            Add(new VTextBox
            {
                Name = nameof(Text),
                Flex =
                {
                    Width = 1
                },
                MaxLines = 25
            });
        }
    }
}
