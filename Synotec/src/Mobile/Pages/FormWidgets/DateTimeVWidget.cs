/*
 * Lays out a question that takes both a date and a time. CreateLayout chooses between compact
 * pickers in the header and inline pickers stacked below it. Both variants are named Date and
 * Time, so the properties find whichever pair was built. The properties use the picker base types,
 * so either variant fits.
 */
using Synotec.Mobile.Presenters.FormWidgets;
using Synotec.Mobile.UI;
using Synotec.Services.Dtos;
using Synotec.Mobile.Pages.Forms;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class DateTimeVWidget : FormVWidget
    {
        public VDatePickerBase Date => Find<VDatePickerBase>("Date");
        public VTimePickerBase Time => Find<VTimePickerBase>("Time");

        public void CreateLayout(bool isHorizontal)
        {
            if (isHorizontal)
            {
                // Horizontal mode takes half the header width and right-aligns the two pickers.
                // Wrapping lets the time picker drop under the date picker when both do not fit on
                // one line.
                this.HeaderLayout.Add(
                    new VLayout
                    {
                        Flex = { Width = 0.5f, Justify = FlexAlign.End, Wrap = FlexWrap.Wrap },
                        Children =
                        {
                            new VDatePicker
                            {
                                Name = nameof(Date),
                                Flex = { Margin = FlexExtensions.TopBottom(4) }
                            },
                            new VTimePicker
                            {
                                Name = nameof(Time),
                                Flex = { Margin = FlexExtensions.TopBottom(4) }
                            }
                        }
                    });
            }
            else
            {
                // Vertical mode adds a column below the header with full-width inline pickers, the
                // date above the time.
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
                            },
                            new VTimeInlinePicker
                            {
                                Name = nameof(Time),
                                Flex = { Width = 1f, Padding = new FlexSpacing(5f, 10f) }
                            }
                        }
                    });
            }
        }

        public DateTimeVWidget() : base()
        {
        }
    }
}
