namespace Synotec.Mobile.UI
{
    /// <summary>
    /// List row with a button after the usual thumb and titles.
    /// </summary>
    public class VButtonListItem : VListItem
    {
        public VButtonListItem()
        {
            Add(new VButton
            {
                Name = nameof(Button),
                Flex = { Margin = FlexExtensions.Left(10), AlignSelf = FlexAlign.Center, Shrink = 0 },
            });
        }

        public override string ReuseKey => "VButton" + base.ReuseKey;

        public VButton Button => Find<VButton>(nameof(Button));
    }
}
