/*
 * Implements the tab history command handler with members that do nothing, so a caller can hold a
 * handler and invoke it even when no commands are to be registered.
 */
using System;
using EnvDTE;

namespace ZalriLio.SQLQueryKeeper.Commands
{
    public sealed class EmptyTabHistoryCommandHandler : ITabHistoryCommandHandler
    {
        public void CreateCommands(AddIn addInInstance, Action showRecentlyClosedTabs, Action showOpenTabs)
        {
            // do nothing!
        }

        public void Dispose()
        {
            // do nothing!
        }

        public void QueryStatus(string CmdName, vsCommandStatusTextWanted NeededText, ref vsCommandStatus StatusOption, ref object CommandText)
        {
            // do nothing!
        }

        public void Exec(string CmdName, vsCommandExecOption ExecuteOption, ref object VariantIn, ref object VariantOut, ref bool Handled)
        {
            // do nothing!
        }
    }
}
