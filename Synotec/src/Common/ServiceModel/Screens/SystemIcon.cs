/*
 * Forty-five built-in icon identifiers numbered 0 to 44 in declared order.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using NRosa.Core.Model;
using System.Collections.Generic;

namespace Synotec.Common.ServiceModel.Screens
{
    public enum SystemIcon
    {
        /// <summary>
        /// Form is 0, so default(SystemIcon) is Form rather than NotFound (14).
        /// </summary>
        Form,
        List,
        Documents,
        Flag,
        History,
        Settings,
        Info,
        Back,
        ArrowLeft,
        ArrowRight,
        Filter,
        Stop,
        CheckboxSelected,
        CheckboxEmpty,
        NotFound,
        Loading,
        Forward,
        PageFirst,
        PagePrevious,
        PageNext,
        PageLast,
        Sync,
        SyncCross,
        SyncTick,
        /// <summary>
        /// AnnoText is 24, directly before the numbered run.
        /// </summary>
        AnnoText,
        /// <summary>
        /// Anno1 is 25, so each AnnoN has value 24 plus N; for example, Anno20 is 44.
        /// </summary>
        Anno1, 
        Anno2, 
        Anno3, 
        Anno4, 
        Anno5, 
        Anno6,  
        Anno7, 
        Anno8, 
        Anno9, 
        Anno10,
        Anno11,
        Anno12,
        Anno13,
        Anno14,
        Anno15,
        Anno16,
        Anno17,
        Anno18,
        Anno19,
        Anno20
    };
}
