/*
 * Lays out a date-only question, and CreateLayout chooses a compact picker in the header or an
 * inline picker below it. Both variants are named Date, so the Date property, typed to the picker
 * base class, resolves whichever one was built.
 */
using Synotec.Mobile.Presenters.FormWidgets;
using Synotec.Mobile.UI;
using Synotec.Services.Dtos;
using Synotec.Mobile.Pages.Forms;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class DateVWidget : FormVWidget
    {
        public VDatePickerBase Date => Find<VDatePickerBase>("Date");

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
                            new VDatePicker
                            {
                                Name = nameof(Date),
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
                            new VDateInlinePicker
                            {
                                Name = nameof(Date),
                                Flex = { Width = 1f, Padding = new FlexSpacing(5f, 10f) }
                            }
                        }
                    });
            }
        }

        public DateVWidget() : base()
        {
        }
    }
}
