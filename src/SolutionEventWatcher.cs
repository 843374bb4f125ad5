/*
 * Listens to Visual Studio solution events and turns the before-close notification into the
 * BeforeCloseSolution event; every other callback does nothing and returns 0 (S_OK), and none sets
 * pfCancel, so closing or unloading is never vetoed. The constructor registers the instance with
 * the service source and keeps the cookie, and Dispose hands that cookie back to end the
 * subscription. Handlers attached after construction only see closes that happen after they
 * attach.
 */
using System;
using Microsoft.VisualStudio.Shell.Interop;
using ZalriLio.SQLQueryKeeper.Interfaces;

namespace ZalriLio.SQLQueryKeeper
{
    /// <summary>
    /// Handles IVsSolutionEvent
    /// </summary>
    public class SolutionEventWatcher : IVsSolutionEvents, IDisposable, ISolutionEventWatcher
    {
        int IVsSolutionEvents.OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
        {
            return 0;
        }

        int IVsSolutionEvents.OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
        {
            return 0;
        }

        int IVsSolutionEvents.OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
        {
            return 0;
        }

        int IVsSolutionEvents.OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
        {
            return 0;
        }

        int IVsSolutionEvents.OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel)
        {
            return 0;
        }

        int IVsSolutionEvents.OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy)
        {
            return 0;
        }

        int IVsSolutionEvents.OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
        {
            return 0;
        }

        int IVsSolutionEvents.OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
        {
            return 0;
        }

        int IVsSolutionEvents.OnBeforeCloseSolution(object pUnkReserved)
        {
            // Subscribers run synchronously inside the shell callback, before the solution
            // actually closes.
            BeforeCloseSolution?.Invoke();
            return 0;
        }

        int IVsSolutionEvents.OnAfterCloseSolution(object pUnkReserved)
        {
            return 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionEventWatcher"/> class.
        /// </summary>
        public SolutionEventWatcher(IServiceSource serviceSource)
        {
            _serviceSource = serviceSource;
            // Registration happens inside the constructor, so the instance can receive callbacks
            // before the caller has attached any handlers.
            _serviceSource.AdviseSolutionEvents(this, out _cookie);
        }

        /// <summary>
        /// Occurs before close solution.
        /// </summary>
        public event Action BeforeCloseSolution;

        public void Dispose()
        {
            // Any failure while unsubscribing is swallowed so that disposal never throws.
            try
            {
                _serviceSource.UnadviseSolutionEvents(_cookie);
            }
            catch
            {
            }
        }
        readonly IServiceSource _serviceSource;
        readonly uint _cookie;
    }
}
