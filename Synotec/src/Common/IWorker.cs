/*
 * Creates an IScheduler for an action, given a default delay in milliseconds.
 */
using NRosa.Core.Model;
using System;

namespace Synotec.Common
{
    public interface IWorker
    {
        IScheduler GetScheduler(Action action, int defaultDelayMs);
    }
}
