namespace Synotec.Mobile.UI
{
    public static class ThemeSetting
    {
        /// <summary>
        /// Height in dp of a one-line text box.
        /// </summary>
        public static int TextBoxHeight => 40;
    }
}
