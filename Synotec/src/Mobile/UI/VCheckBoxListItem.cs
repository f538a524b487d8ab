namespace Synotec.Mobile.UI
{
    /// <summary>
    /// List row with a check box in front of the usual thumb and titles.
    /// </summary>
    public class VCheckBoxListItem : VListItem
    {
        public VCheckBoxListItem()
        {
            InsertAt(0, new VCheckBox
            {
                Name = nameof(CheckBox),
                Flex = { Margin = FlexExtensions.Right(10), AlignSelf = FlexAlign.Center },
            });
        }

        public override string ReuseKey => "VCheckBox" + base.ReuseKey;

        public VCheckBox CheckBox => Find<VCheckBox>(nameof(CheckBox));
    }
}
