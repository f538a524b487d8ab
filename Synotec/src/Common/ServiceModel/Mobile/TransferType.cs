/*
 * Sixteen transfer kinds numbered 0 to 15 in declared order.
 */
namespace Synotec.Common.ServiceModel.Mobile
{
    public enum TransferType
    {
        ProviderFile,
        DocFile,
        ScreenFile,
        PublicFile,
        DataSources,
        HostedDS,
        FormEntry,
        FormEntryFileUp,
        FormEntryFileDown,
        DeviceEvents,

        /// <summary>
        /// The blank line above does not reset numbering, so UserContentSearch is 10.
        /// </summary>
        UserContentSearch,
        UserTaskSearch,
        TaskUpdate,
        AppStateUp,
        TaskFile,
        DSConnectors
    }
}
