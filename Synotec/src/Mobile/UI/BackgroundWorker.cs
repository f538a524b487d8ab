/*
 * Runs queued actions on one named background thread, with optional delays, a priority lane and
 * cancellation. BackgroundWorker keeps a priority queue and a normal queue of jobs. Each Schedule
 * overload enqueues a job, starts the thread if it is not alive and sets a wake signal. The thread
 * loop peeks the priority queue before the normal one, runs the head job once it is due and then
 * dequeues it. Actions given to RunWhenNotBusy become undelayed jobs only when both job queues are
 * empty. BackgroundScheduler uses a worker to debounce one action.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Android.OS;
using Synotec.Common;

#nullable enable

namespace Synotec.Mobile.UI;

/// <summary>
/// Each Schedule call cancels the previously queued job and queues a new delayed one, so calls
/// closer together than the delay produce one run. With the 100 ms default, calls at 0 ms and 50 ms
/// cancel the first job, and the action runs once at about 150 ms.
/// </summary>
public class BackgroundScheduler
    : IScheduler, IDisposable
{
    private const int DEFAULT_CANCEL_DELAY_MS = 100;
    
    private int _defaultDelayMs;
    private Action? _action;
    private BackgroundWorker? _worker;
    
    /// <summary>
    /// Token source of the most recently queued job, or null when none is pending. It is only read
    /// and replaced under _cancellationSourceLock.
    /// </summary>
    private CancellationTokenSource? _cancellationSource;
    private readonly object _cancellationSourceLock = new();

    public BackgroundScheduler(BackgroundWorker worker, Action action, int? defaultDelayMs)
    {
        _worker = worker;
        _action = action;
        // A null delay falls back to 100 ms, but an explicit 0 is kept and makes the job due at
        // once.
        _defaultDelayMs = defaultDelayMs ?? DEFAULT_CANCEL_DELAY_MS;
    }
    
    public void Schedule(int? delayMs = null)
    {
        lock (_cancellationSourceLock)
        {
            // The cancelled job stays queued until the worker thread drops it on reaching the head
            // of its queue.
            _cancellationSource?.Cancel();
            _cancellationSource = _worker!.Schedule(delayMs ?? _defaultDelayMs, _action!);
        }
    }
    
    /// <summary>
    /// A runNow call invokes the action synchronously on the caller's thread and leaves any queued
    /// job in place, so the action can run again when that job comes due.
    /// </summary>
    public void ScheduleOrRunNow(bool runNow, int? delayMs = null)
    {
        if (runNow)
        {
            _action!.Invoke();
            return;
        }
        
        Schedule(delayMs);
    }
    
    public void Cancel()
    {
        lock (_cancellationSourceLock)
        {
            _cancellationSource?.Cancel();
            _cancellationSource = null;
        }
    }
    
    public void Dispose()
    {
        Cancel();
        _worker = null;
        _action = null;
    }
}

public class BackgroundWorker
    : IWorker, IDisposable
{
    public const int DEFAULT_DELAY_MS = 5;

    /// <summary>
    /// These callbacks run on the worker thread. OnStartProcessing fires before the first job of a
    /// busy stretch, OnFinishProcessing fires when the queues drain, and OnException receives
    /// errors thrown by jobs.
    /// </summary>
    public Action? OnStartProcessing;
    public Action? OnFinishProcessing;
    public Action<Exception>? OnException;
    
    private bool _isDisposing;
    private readonly Thread _thread;
    private readonly ManualResetEventSlim _workSignal = new(false);
    private readonly ConcurrentQueue<Job> _queue = new();
    private readonly ConcurrentQueue<Job> _priorityQueue = new();
    private readonly ConcurrentQueue<Action> _pendingActionQueue = new();

    public BackgroundWorker(string name)
    {
        Name = name;
        _thread = new Thread(Process)
        {
            Name = name,
            IsBackground = true,
        };
    }
    
    public string Name { get; private set; }

    public void Start()
    {
        if (_thread.IsAlive && _isDisposing == false)
        {
            throw new InvalidOperationException("Already Started");
        }

        _thread.Start();
    }

    public BackgroundScheduler GetScheduler(Action action, int? defaultDelayMs = null)
    {
        return new BackgroundScheduler(this, action, defaultDelayMs);
    }
    
    /// <summary>
    /// The int is passed on as the scheduler's default delay, so the 100 ms fallback never applies
    /// here.
    /// </summary>
    IScheduler IWorker.GetScheduler(Action action, int defaultDelayMs)
    {
        return GetScheduler(action, defaultDelayMs);
    }

    public void Schedule(Action action, bool isPriority = false)
    {
        // Even this overload delays the job by 5 ms rather than 0.
        Schedule(action, DEFAULT_DELAY_MS, isPriority);
    }
    
    public void Schedule(Action action, int delayMs, bool isPriority = false)
    {
        Schedule(new Job(action, delayMs, isPriority));
    }

    public void ScheduleOrRunNow(bool runNow, Action action, bool isPriority = false)
    {
        if (runNow)
        {
            action();
            return;
        }
        Schedule(action, DEFAULT_DELAY_MS, isPriority);
    }
    
    /// <summary>
    /// Only this overload enables cancellation, so jobs queued through the other overloads never
    /// report IsCancelled.
    /// </summary>
    public CancellationTokenSource Schedule(int delayMs, Action action, bool isPriority = false)
    {
        var job = new Job(action, delayMs, isPriority);
        Schedule(job);
        return job.EnableCancellation();
    }

    private void Schedule(Job job)
    {
        if (!_thread.IsAlive)
        {
            Start();
        }
        
        if (job.IsPriority)
        {
            _priorityQueue.Enqueue(job);
        }
        else
        {
            _queue.Enqueue(job);
        }
        
        _workSignal.Set();
    }

    /// <summary>
    /// The action moves to the normal queue with no delay only after both job queues are empty,
    /// including delayed jobs.
    /// </summary>
    public void RunWhenNotBusy(Action action)
    {
        _pendingActionQueue.Enqueue(action);
        _workSignal.Set();
    }

    /// <summary>
    /// The set-signal check covers the moment after an enqueue and before the thread resets the
    /// signal.
    /// </summary>
    public bool IsBusy => HasJobs 
                          || !_pendingActionQueue.IsEmpty
                          || _workSignal.IsSet;

    private bool HasJobs => !_queue.IsEmpty || !_priorityQueue.IsEmpty;

    /// <summary>
    /// Restarts ProcessInternal if anything escapes it. The method ends only when ProcessInternal
    /// returns, which happens once _isDisposing is set.
    /// </summary>
    private void Process()
    {
        while (true)
        {
            try
            {
                ProcessInternal();
                break;
            }
            catch
            {
                // should already have been reported by now
            }
        }
    }
    
    private void ProcessInternal()
    {
        var didIndicateProcessing = false;
        
        // Runs at most one job per call. If the priority head is missing, cancelled or not due,
        // the normal queue head is tried instead. If neither can run, the call returns and the
        // outer loop polls again.
        void processNext()
        {
            Job? job = null;
            try
            {
                // Find Next Job To Process
                _priorityQueue.TryPeek(out var nextJob);
                if (nextJob == null || HandleCancelledOrNotReady(nextJob))
                {
                    _queue.TryPeek(out nextJob);
                }

                if (nextJob == null || HandleCancelledOrNotReady(nextJob))
                {
                    return;
                }

                job = nextJob;
                
                // By This Point, We're Ready To Do Actual Processing
                if (!didIndicateProcessing)
                {
                    didIndicateProcessing = true;
                    OnStartProcessing?.Invoke();
                }
                
                // Actual Job Processing
                job.Run(this);
            }
            catch (Exception ex)
            {
                OnException?.Invoke(ex);
            }
            finally
            {
                if (job != null)
                {
                    // Removing the head here removes the job just run, because only this thread
                    // dequeues and other threads only append.
                    var queue = job.IsPriority ? _priorityQueue : _queue;
                    queue.TryDequeue(out _);
                }
            }
        }
        
        // While any job is queued, even one not yet due, the loop keeps polling without waiting on
        // the signal.
        while (!_isDisposing)
        {
            if (HasJobs)
            {
                processNext();
                continue;
            }

            while (!_pendingActionQueue.IsEmpty)
            {
                _pendingActionQueue.TryPeek(out var action);
                Schedule(action!, 0);
                _pendingActionQueue.TryDequeue(out action);
            }

            if (!HasJobs)
            {
                if (didIndicateProcessing)
                {
                    didIndicateProcessing = false;
                    try
                    {
                        OnFinishProcessing?.Invoke();
                    }
                    catch
                    {
                        // don't need to report again.
                    }
                }
                
                // A Set that arrives between Wait and Reset is cleared, but its job or action is
                // already queued and is found on the next pass.
                _workSignal.Wait();
                _workSignal.Reset();
            }
        }
    }
    
    /// <summary>
    /// Returns true when the job cannot run now, and assumes the job is the head of its queue. A
    /// cancelled job is dropped. A job not yet due is appended again and the head removed, which
    /// rotates it to the tail.
    /// </summary>
    private bool HandleCancelledOrNotReady(Job job)
    {
        var queue = job.IsPriority ? _priorityQueue : _queue;
        
        if (job.IsCancelled)
        {
            queue.TryDequeue(out job!);
            return true;
        }
        
        if (!job.IsReadyToRun)
        {
            queue.Enqueue(job);
            queue.TryDequeue(out job!);
            return true;
        }

        return false;
    }
      
    public void Dispose()
    {
        _isDisposing = true;
        OnStartProcessing = null;
        OnFinishProcessing = null;
        OnException = null;
        // Waking the thread lets it see _isDisposing and exit, leaving any remaining queued jobs
        // unrun.
        _workSignal.Set();
    }

    private class Job
        : IDisposable
    {
        private readonly DateTime _runAt;
        private CancellationTokenSource? _cancellationSource;
        private CancellationToken? _cancellationToken;
        
        public bool IsPriority { get; private set; }

        private Job() { }
        
        public Job(Action action, int delayMs, bool isPriority)
        {
            Action = action;
            IsPriority = isPriority;
            // A delay of 0 makes the job due at DateTime.MinValue, meaning at once. Any other
            // delay makes it due delayMs after construction.
            _runAt = delayMs == 0
                ? DateTime.MinValue
                : CoreTime.UtcNow.AddMilliseconds(delayMs);
        }

        public Action? Action { get; private set; }

        public CancellationTokenSource EnableCancellation()
        {
            _cancellationSource = new CancellationTokenSource();
            _cancellationToken = _cancellationSource.Token;
            return _cancellationSource;
        }
        
        public bool IsCancelled => _cancellationToken is { IsCancellationRequested: true };

        public bool IsReadyToRun => !IsCancelled && CoreTime.UtcNow >= _runAt;

        /// <summary>
        /// Exceptions from a cancelled job are swallowed. Other exceptions are rethrown to
        /// processNext, which hands them to OnException.
        /// </summary>
        public void Run(BackgroundWorker worker)
        {
            try
            {
                Action?.Invoke();
            }
            catch (Exception)
            {
                // If This Was Cancelled - It Doesn't Really Count As An Error
                if (_cancellationToken is { IsCancellationRequested: true })
                {
                    return;
                }
                
                // Otherwise, Re-Thrown = Serious Error Occurred, Allow For Expose
                throw;
            }
        }

        public void Dispose()
        {
            Action = null;
        }
    }
}

public class InterlockedInt
{
    private int _value;

    public InterlockedInt(int value = 0)
    {
        _value = value;
    }

    public int Increment()
    {
        return Interlocked.Increment(ref _value);
    }

    public int Decrement()
    {
        return Interlocked.Decrement(ref _value);
    }

    public int GetValue()
    {
        // Adding 0 makes the read atomic.
        return Interlocked.Add(ref _value, 0);
    }
    
    public int SetValue(int value)
    {
        // Returns the previous value.
        return Interlocked.Exchange(ref _value, value);
    }
}
