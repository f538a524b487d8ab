/*
 * Three bind modes; None is 0, and Upsert and Delete follow.
 */
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using NRosa.Core.Model;

namespace Synotec.Common.ServiceModel.Screens
{
    public enum FormDesignDataSourceBindType
    {
        None,
        Upsert,
        Delete
    };
}
