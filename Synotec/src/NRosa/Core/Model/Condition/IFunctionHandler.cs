/*
 * Named function for expression evaluation: prototypes, RawArgs and RealTime flags, and Eval over
 * an object array.
 */
using NRosa.Core.Util.Externalizable;
using NRosa.Xpath.Expressions;
using System;
using System.Collections.Generic;

namespace NRosa.Core.Model.Condition
{
    public interface IFunctionHandler
    {
        String GetName();
        List<object> GetPrototypes();
        Boolean RawArgs();
        Boolean RealTime();
        object Eval(Object[] args);
    }
}
