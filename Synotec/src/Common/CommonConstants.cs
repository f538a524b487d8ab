using System;
using Synotec.Common.ServiceModel.Screens;

namespace Synotec.Common
{
    public static class CommonConstants
    {
        /// <summary>
        /// Keys of the app's built-in screens, as screen interactions name them.
        /// </summary>
        public static readonly Guid SCREEN_SETTINGS = Guid.Parse("00000000-0000-0000-0000-000000000101");
        public static readonly Guid SCREEN_DEFAULT_START = Guid.Parse("00000000-0000-0000-0000-000000000102");
        public static readonly Guid SCREEN_ENTRY_DRAFTS = Guid.Parse("00000000-0000-0000-0000-000000000103");
        public static readonly Guid SCREEN_ENTRY_HISTORY = Guid.Parse("00000000-0000-0000-0000-000000000104");
        public static readonly Guid SCREEN_TASKS = Guid.Parse("00000000-0000-0000-0000-000000000105");
        public static readonly Guid SCREEN_TASK_DETAILS = Guid.Parse("00000000-0000-0000-0000-000000000106");

        /// <summary>
        /// The built-in icon names; the app draws them from its "Screen_" icon set.
        /// </summary>
        public static readonly string[] SystemAndScreenIcons = Enum.GetNames(typeof(SystemIcon));

        public static bool IsBuiltinAppScreen(Guid screenKey) =>
            screenKey == SCREEN_SETTINGS || screenKey == SCREEN_ENTRY_DRAFTS || screenKey == SCREEN_ENTRY_HISTORY
            || screenKey == SCREEN_TASKS || screenKey == SCREEN_TASK_DETAILS;
    }
}
