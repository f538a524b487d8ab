/*
 * Provides the base layout for the question widgets: a column whose header row holds a question
 * block with title and help labels. Subclasses add their controls either into HeaderLayout, beside
 * the question, or into the widget itself, below the header.
 */
using Synotec.Common.Utils;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Pages.FormWidgets
{
    public class FormVWidget : VLayout
    {
        public VLayout HeaderLayout => Find<VLayout>("HeaderLayout");
        public VLayout QuestionLayout => Find<VLayout>("QuestionLayout");
        public VLabel TitleText => Find<VLabel>("TitleText");
        public VLabel HelpText => Find<VLabel>("HelpText");

        public FormVWidget()
        {
            this.Flex = new FlexSettings { Direction = FlexDirection.Column, AlignItems = FlexAlign.Center };
            // The minimum height is recomputed on each layout. With a title or help text, the
            // header is at least one text-box height tall; otherwise it collapses to 5.
            this.Add(new VLayout("HeaderLayout")
            {
                Flex = { MinHeightFn = () => TitleText.Text.HasValue() || HelpText.Text.HasValue() ? ThemeSetting.TextBoxHeight : 5, Justify = FlexAlign.SpaceBetween, AlignSelf = FlexAlign.Stretch, AlignItems = FlexAlign.Start, PreemptLayout = FlexPreempt.SelfRecurse },
                Children =
                {
                    new VLayout("QuestionLayout")
                    {
                        // The same check sets the minimum width of the question block to four less
                        // than the text-box height, or 0 when both labels are empty.
                        Flex = { Direction = FlexDirection.Column, Width = 1f, MinWidthFn = () => TitleText.Text.HasValue() || HelpText.Text.HasValue() ? ThemeSetting.TextBoxHeight - 4 : 0, Justify = FlexAlign.Center, Padding = new FlexSpacing(10f, 5f, 10f, 5f)},
                        Children =
                        {
                            new VLabel("TitleText") { Flex = { Shrink = 0f } },
                            new VLabel("HelpText") { Flex = { Shrink = 0f } }
                        } 
                    }
                }
            });
        }
    }
}
