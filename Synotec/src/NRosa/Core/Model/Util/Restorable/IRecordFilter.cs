/*
 * Returns a Boolean decision for any object passed in.
 */
using System;

namespace NRosa.Core.Model.Util.Restorable
{
    public interface IRecordFilter
    {
        Boolean Filter(Object o);
    }
}
