/*
 * Twenty-three interaction kinds numbered 0 to 22; None is 0, so default(InteractionType) is None.
 */
namespace Synotec.Common.ServiceModel.Screens
{
    public enum InteractionType
    {
        None,
        Dialer,
        OpenWeb,
        OpenDoc,
        OpenScreen,
        OpenURLInApp,
        OpenEntry,
        OpenTask,
        CreateSMS,
        CreateEmail,
        ShowMapCoords,
        ShowMapAddress,
        RefreshScreen,
        PrintFormEntry,
        ForceSync,
        ExitAllScreens,
        JumpPage,
        UploadForm,
        UploadAndPrintForm,
        ExitNoSave,
        ExitSave,
        SaveNoExit,
        /// <summary>
        /// GeocodeAddress is last at 22; members appended after it leave existing values unchanged.
        /// </summary>
        GeocodeAddress
    };
}
