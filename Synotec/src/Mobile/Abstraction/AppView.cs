/*
 * Thirty-six app views numbered 0 to 35; Login is 0, so default(AppView) is Login.
 */
namespace Synotec.Mobile.Abstraction
{
    public enum AppView
    {
        Login,
        IconBoard,
        Settings,
        Listing,
        Detail,
        Mapping,
        Tasks,
        TaskDetail,
        Form,
        SavedEntries,
        History,
        /// <summary>
        /// Values are positional: MapDisplay is 11, so inserting a member above it shifts it.
        /// </summary>
        MapDisplay, 
        MapCapture,
        SketchCapture,
        BarcodeCapture,
        Filter,
        TaskFiles, 
        ImageDisplay, 
        FormEntryPrint,
        WebDisplay,
        ImageCropDisplay,
        ImageCapture,
        /// <summary>
        /// The Ext-prefixed run starts here at 22 and ends with ExtWirelessSettings at 35.
        /// </summary>
        ExtAudioSelect,
        ExtAudioPlay,
        ExtAudioCapture,
        ExtVideoSelect,
        ExtVideoPlay,
        ExtVideoCapture,
        ExtImageSelect,
        ExtImageMultiSelect,
        ExtImageCapture,
        ExtNFCCapture,
        ExtFileView,
        ExtFileSelect,
        ExtNavigateMap,
        ExtWirelessSettings
    }
}
