using System;
using System.Threading;
using LiteDB;

namespace Synotec.Mobile.Utils
{
    /// <summary>
    /// A LiteDatabase guarded by a mutex. Dispose is hidden with new, so it only releases the lock
    /// and the file stays open until Destroy is called.
    /// </summary>
    public class SerializedLiteDatabase : LiteDatabase, IDisposable
    {
        /// <summary>
        /// Upgrade=true lets LiteDB open files written in an older format. Dates come back as UTC
        /// through UtcDate: LiteDB 5 reads no Utc key from the connection string.
        /// </summary>
        public SerializedLiteDatabase(string dbPath) : base($"Filename={dbPath};Upgrade=true;Utc=true")
        {
            UtcDate = true;
        }

        /// <summary>
        /// Counts how many times the mutex is held. The Mutex is re-entrant, so the same thread may
        /// nest calls.
        /// </summary>
        private int _mutexAcquired;
        private readonly Mutex _mut = new Mutex();

        public void WaitUntilSafe()
        {
            // WaitOne with no timeout waits forever. DBTIMEOUT is not used for this wait.
            if (_mut.WaitOne())
                Interlocked.Increment(ref _mutexAcquired);
        }

        public new void Dispose()
        {
            if (_mutexAcquired > 0)
            {
                // ReleaseMutex throws if this thread does not own the mutex, so the dispose must
                // happen on the thread that acquired it.
                _mut.ReleaseMutex();
                Interlocked.Decrement(ref _mutexAcquired);
            }
        }

        public void Destroy()
        {
           // Calls the real LiteDatabase dispose, which closes the file.
           base.Dispose();
            _mut.Close();
            _mutexAcquired = 0;
        }
    }
}
