/*
 * Builds the file field's choose and view buttons on top of the binary-field base. CreateLayout
 * either appends them to the header's action row after the clear button with short captions, or
 * adds them to the body with full margins and longer captions. The accessors find the buttons by
 * name, so they have nothing to return until CreateLayout has run.
 */
using System.Collections.Generic;
using Synotec.Service.Dto;
using Synotec.Mobile.Services;
using Synotec.Mobile.UI;
using ServiceStack;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class FileVWidget : BinaryVWidget
    {
        public VButton ChooseBtn => Find<VButton>(nameof(ChooseBtn));
        public VButton ViewBtn => Find<VButton>(nameof(ViewBtn));

        /// <summary>
        /// Call once per widget, because a second call adds duplicate buttons with the same names.
        /// Choose uses the default colour and view uses green in both branches.
        /// </summary>
        public void CreateLayout(bool isHorizontal)
        {
            if (isHorizontal)
            {
                // In the horizontal form the buttons follow the clear button in the action row, in
                // the order choose then view, with the same AllButRight margins as the clear
                // button.
                ActionLayout.AddRange(new List<VVisualElement>
                {
                    new VButton
                    {
                        Name = nameof(ChooseBtn),
                        Text = VirtualUI.T.Choose,
                        Flex =
                        {
                            Margin = FlexExtensions.AllButRight(5)
                        },
                        BgColor = VirtualUI.S.Color_DefaultBtnBg
                    },
                    new VButton
                    {
                        Name = nameof(ViewBtn),
                        Text = VirtualUI.T.View,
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
                // In the vertical form the buttons go into the body below the header. They keep
                // the same names and colours but use the longer file captions.
                Add(new VButton
                {
                    Name = nameof(ChooseBtn),
                    Text = VirtualUI.T.ChooseFile,
                    Flex =
                    {
                        Margin = FlexExtensions.All(5)
                    },
                    BgColor = VirtualUI.S.Color_DefaultBtnBg
                }, new VButton
                {
                    Name = nameof(ViewBtn),
                    Text = VirtualUI.T.ViewFile,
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
