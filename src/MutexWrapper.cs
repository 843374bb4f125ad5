using System;
using System.Threading;
using log4net;
using ZalriLio.SqlPrompt.Core.Logging;

namespace ZalriLio.SQLQueryKeeper
{
    /// <summary>
    /// Wrapper around a named mutex which allows us to synchronise certain actions across multiple instances of Visual Studio or SSMS.
    /// </summary>
    public class MutexWrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MutexWrapper"/> class.
        /// </summary>
        /// <param name="mutexName">Name of the mutex.</param>
        public MutexWrapper(string mutexName)
        {
            _mutex = new Mutex(false, mutexName);
        }

        /// <summary>
        /// Takes the applicable mutex in scope.
        /// </summary>
        /// <param name="description">The description of what is being locked until the returned object is disposed.</param>
        /// <returns>An object that must be disposed when blocking access to other actors.</returns>
        public IDisposable Take(string description)
        {
            return new MutexHandle(_mutex, description);
        }

        private static readonly TimeSpan s_MutexWaitTime = TimeSpan.FromSeconds(1);
        private static readonly ILog s_Logger = LogService.GetLogger(typeof(MutexWrapper));
        private const int c_TimesToWait = 60;

        private readonly Mutex _mutex;

        private class MutexHandle : IDisposable
        {
            private readonly Mutex _mutex;
            private readonly string _operationIdentifier;

            public MutexHandle(Mutex mutex, string description)
            {
                _operationIdentifier = description + Guid.NewGuid().ToString("D");
                s_Logger.InfoFormat("Taking mutex for {0}", _operationIdentifier);
                try
                {
                    _mutex = mutex;
                    bool gotMutex = false;
                    for (var numTimes = 0; numTimes < c_TimesToWait; numTimes++)
                    {
                        gotMutex = _mutex.WaitOne(s_MutexWaitTime);
                        if (gotMutex)
                        {
                            return;
                        }

                        s_Logger.WarnFormat("Failed to get mutex after waiting {0} second", numTimes + 1);
                    }

                    if (!gotMutex)
                    {
                        throw new TimeoutException("Unable to acquire mutex in acceptable time");
                    }
                }
                catch (AbandonedMutexException)
                {
                    // no problem
                }
            }

            public void Dispose()
            {
                s_Logger.InfoFormat("Releasing mutex for {0}", _operationIdentifier);
                _mutex.ReleaseMutex();
            }
        }
    }
}
