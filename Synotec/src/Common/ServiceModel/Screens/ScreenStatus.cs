/*
 * Six statuses; the locked variants come last, TestLocked at 4 and DraftLocked at 5.
 */
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;

namespace Synotec.Common.ServiceModel.Screens
{
    public enum ScreenStatus
    {
        Draft,
        Published,
        Archived,
        Test,
        TestLocked,
        DraftLocked
    };
}
