/*
 * Adapts ServiceProvider into IServiceSource, exposing solution event subscription, the external
 * files project and the shell; each member looks its service up afresh on every call and nothing
 * is cached.
 */
using Microsoft.VisualStudio.Shell.Interop;

namespace ZalriLio.SQLQueryKeeper
{
    public sealed class ServiceSource : IServiceSource
    {
        private readonly ServiceProvider _serviceProvider;

        public ServiceSource(ServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public void AdviseSolutionEvents(IVsSolutionEvents vsSolutionEvents, out uint cookie)
        {
            // The cookie returned here identifies the subscription and must be handed back to
            // UnadviseSolutionEvents to stop the notifications.
            var solution = (IVsSolution)_serviceProvider.GetService(typeof(IVsSolution), typeof(IVsSolution));
            solution.AdviseSolutionEvents(vsSolutionEvents, out cookie);
        }

        public void UnadviseSolutionEvents(uint cookie)
        {
            var solution = (IVsSolution)_serviceProvider.GetService(typeof(IVsSolution), typeof(IVsSolution));
            solution.UnadviseSolutionEvents(cookie);
        }

        public int GetExternalFilesProject(out IVsProject vsProject)
        {
            var externalFilesManager = (IVsExternalFilesManager)_serviceProvider.GetService(typeof(IVsExternalFilesManager), typeof(IVsExternalFilesManager));
            return externalFilesManager.GetExternalFilesProject(out vsProject);
        }

        /// <summary>
        /// Evaluated on each access, so every read performs a new service query.
        /// </summary>
        public IVsShell Shell => (IVsShell)_serviceProvider.GetService(typeof(IVsShell), typeof(IVsShell));
    }
}
