/*
 * Gates one shared SQLite connection with a mutex: WaitUntilSafe blocks until the lock is taken
 * and counts the hold, Dispose releases one hold, and Destroy closes both the connection and the
 * mutex.
 */
using System;
using System.Threading;
using SQLite;

namespace Synotec.Mobile.Utils
{
    public class DeprecatedSqliteSerializedConnection : SQLiteConnection, IDisposable
    {
        public DeprecatedSqliteSerializedConnection(string dbPath) : base(dbPath, true)
        {
        }

        // Mutex for access to SQLLite <see cref="http://sqlite.org/lockingv3.html"/>
        private int _mutexAcquired;
        private readonly Mutex _mut = new Mutex();

        public void WaitUntilSafe()
        {
            if (_mut.WaitOne())
                Interlocked.Increment(ref _mutexAcquired);
        }

        /// <summary>
        /// Because the class lists IDisposable itself, a using block calls this hidden Dispose,
        /// which only releases the mutex and leaves the connection open.
        /// </summary>
        public new void Dispose()
        {
            if (_mutexAcquired > 0)
            {
                _mut.ReleaseMutex();
                Interlocked.Decrement(ref _mutexAcquired);
            }
        }

        public void Destroy()
        {
           base.Close();
            _mut.Close();
            _mutexAcquired = 0;
        }
    }
}
