/*
 * Adds context to an exception's Data, given the exception.
 */
using System;

namespace Synotec.Mobile.Abstraction
{
    public interface IErrorContext
    {
        void AddContextToExceptionData(Exception e);
    }
}
