using System;
using System.Threading;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;

namespace Chat.Core.Helpers
{
    /// <summary>A reader-writer lock that the same thread may take again.</summary>
    public class ReaderWriterLockSlimEx : ReaderWriterLockSlim
    {
        public ReaderWriterLockSlimEx() : base(LockRecursionPolicy.SupportsRecursion)
        {
        }
    }

    public static class Locks
    {
        /// <summary>How long a lock is waited for before the wait goes to the log.</summary>
        internal static readonly TimeSpan SlowWait = TimeSpan.FromSeconds(5);

        public static ReaderWriterLockSlimEx GetLockInstance()
        {
            return new ReaderWriterLockSlimEx();
        }
    }

    /// <summary>Holds the write lock until disposed; a long wait is logged under the owner's name.</summary>
    public sealed class WriteLock : IDisposable
    {
        readonly ReaderWriterLockSlimEx _lock;

        public WriteLock(ReaderWriterLockSlimEx rwLock, string owner)
        {
            _lock = rwLock;
            if (!_lock.TryEnterWriteLock(Locks.SlowWait))
            {
                Mvx.TaggedTrace(MvxTraceLevel.Error, "[Locks]", "{0} still waits for a write lock", owner);
                _lock.EnterWriteLock();
            }
        }

        public void Dispose()
        {
            _lock.ExitWriteLock();
        }
    }

    /// <summary>Holds the read lock until disposed; a long wait is logged under the owner's name.</summary>
    public sealed class ReadLock : IDisposable
    {
        readonly ReaderWriterLockSlimEx _lock;

        public ReadLock(ReaderWriterLockSlimEx rwLock, string owner)
        {
            _lock = rwLock;
            if (!_lock.TryEnterReadLock(Locks.SlowWait))
            {
                Mvx.TaggedTrace(MvxTraceLevel.Error, "[Locks]", "{0} still waits for a read lock", owner);
                _lock.EnterReadLock();
            }
        }

        public void Dispose()
        {
            _lock.ExitReadLock();
        }
    }
}
