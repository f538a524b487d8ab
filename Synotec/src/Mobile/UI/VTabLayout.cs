namespace Synotec.Mobile.UI
{
    /// <summary>
    /// Row of tabs inside a horizontal scroller; each tab is as wide as the scroller divided by
    /// TabsPerScreen, the rest is reached by scrolling.
    /// </summary>
    public class VTabLayout : VLayout<VTabButton>
    {
        int _tabsPerScreen;

        public int TabsPerScreen
        {
            get => _tabsPerScreen;
            set
            {
                _tabsPerScreen = value;
                QueueLayout(nameof(TabsPerScreen));
            }
        }

        public override void Add(VVisualElement child)
        {
            child.Flex.WidthFn = TabWidth;
            base.Add(child);
        }

        float TabWidth()
        {
            if (TabsPerScreen <= 0 || Parent is not VVisualElement scroller)
                return float.NaN;
            return (scroller.Flex.Frame[UIRect.Width] - scroller.Flex.Padding.Horizontal()) / TabsPerScreen;
        }
    }

    public class VTabButton : VButton
    {
        public bool IsSelected { get; set; }
    }
}
