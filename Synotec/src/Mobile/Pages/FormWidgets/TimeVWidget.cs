/*
 * Lays out a time-only question, and CreateLayout chooses a compact picker in the header or an
 * inline picker below it. Both variants are named Time, so the Time property, typed to the picker
 * base class, resolves whichever one was built.
 */
using Synotec.Mobile.Presenters.FormWidgets;
using Synotec.Mobile.UI;
using Synotec.Services.Dtos;
using Synotec.Mobile.Pages.Forms;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class TimeVWidget : FormVWidget
    {
        public VTimePickerBase Time => Find<VTimePickerBase>("Time");

        public void CreateLayout(bool isHorizontal)
        {
            if (isHorizontal)
            {
                // The compact picker sits in a right-justified box half the header wide, next to
                // the question text.
                this.HeaderLayout.Add(
                    new VLayout
                    {
                        Flex = { Width = 0.5f, Justify = FlexAlign.End },
                        Children =
                        {
                            new VTimePicker
                            {
                                Name = nameof(Time),
                                Flex = { Margin = FlexExtensions.AllButLeft(4, 0) }
                            }
                        }
                    });
            }
            else
            {
                // The inline picker spans the full width in a column under the header.
                this.Add(
                    new VLayout
                    {
                        Flex = { Direction = FlexDirection.Column },
                        Children =
                        {
                            new VTimeInlinePicker
                            {
                                Name = nameof(Time),
                                Flex = { Width = 1f, Padding = new FlexSpacing(5f, 10f) }
                            }
                        }
                    });
            }
        }

        public TimeVWidget() : base()
        {
        }
    }
}
