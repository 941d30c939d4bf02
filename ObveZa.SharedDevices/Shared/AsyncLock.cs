using System;
using System.Threading;
using System.Threading.Tasks;

namespace ObveZa.SharedDevices.Shared;

/// <summary>
/// Asynchronous lock type for opportunistic multi-threaded blocking
/// </summary>
/// <remarks>
/// Usage:
/// using(await _mutexAsync.LockAsync())
/// {
///   DoSomething();
/// }
/// </remarks>
public class AsyncLock : IDisposable
{
    /// <summary>
    /// Initial and maximum count are both 1, so only one holder at a time. A Release with no
    /// matching wait exceeds the maximum and throws SemaphoreFullException.
    /// </summary>
    private SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

    /// <summary>
    /// Block until lock is acquired by calling thread.
    /// </summary>
    /// <returns></returns>
    public async Task<AsyncLock> LockAsync()
    {
        // Not reentrant: a holder that locks again waits forever.
        await _semaphoreSlim.WaitAsync().ConfigureAwait(false);
        return this;
    }

    /// <summary>
    /// Block until lock is acquired by calling thread.
    /// </summary>
    /// <returns></returns>
    public AsyncLock Lock()
    {
        _semaphoreSlim.Wait();
        return this;
    }

    /// <summary>
    /// Releases lock.
    /// </summary>
    public void Dispose()
    {
        // Each Lock or LockAsync call must be paired with exactly one Dispose.
        _semaphoreSlim.Release();
    }
}
