/*
 * Creates the add-in's commands once and routes the IDE's Exec and QueryStatus calls to whichever
 * command's full name matches. CreateCommands must run before routing can match anything, since it
 * stores the ProgID used to build each full name; until then the list is empty and both calls
 * leave their outputs unchanged. Failures during creation and disposal are logged as warnings and
 * do not propagate to the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnvDTE;
using ZalriLio.SqlPrompt.Core.Logging;
using ZalriLio.SqlPrompt.Metadata;
using ZalriLio.SqlPrompt.Metadata.Options;

namespace ZalriLio.SQLQueryKeeper.Commands
{
    public sealed class TabHistoryCommandHandler : ITabHistoryCommandHandler
    {
        private static readonly log4net.ILog s_Logger = LogService.GetLogger(typeof(TabHistoryCommandHandler));
        private readonly ITabMagicOptions _options;
        private readonly ILicence _licence;
        private readonly List<ICommand> _commands;
        private string _addInInstanceId;

        public TabHistoryCommandHandler(ITabMagicOptions options, ILicence licence)
        {
            _options = options;
            _licence = licence;
            _commands = new List<ICommand>();
        }

        public void CreateCommands(AddIn addInInstance, Action showRecentlyClosedTabs, Action showOpenTabs)
        {
            // A non-empty list means creation already ran, so later calls add no duplicate
            // commands; if the first constructor threw, the list stays empty and a later call
            // tries again.
            if (_commands.Any()) return;

            _addInInstanceId = addInInstance.ProgID;
            try
            {
                _commands.Add(new FindTabCommand(addInInstance, _options, _licence, showOpenTabs));

                var allTheBars = new CommandBar(addInInstance.DTE, _options);
                _commands.Add(new RecentlyClosedTabsCommand(addInInstance, allTheBars, _options, _licence, showRecentlyClosedTabs));
            }
            catch (Exception e)
            {
                s_Logger.Warn("Failed to add commands to SSMS", e);
            }
        }

        public void Dispose()
        {
            try
            {
                foreach (var command in _commands)
                {
                    command.Dispose();
                }
            }
            catch (Exception e)
            {
                s_Logger.Warn("Unable to dispose of command", e);
            }
        }

        public void Exec(string cmdName, vsCommandExecOption executeOption, ref object variantIn, ref object variantOut, ref bool handled)
        {
            // Ref parameters cannot be captured by a lambda, so they are copied to locals and the
            // outputs are written back afterwards; variantIn is not copied back.
            var localVariantIn = variantIn;
            var localVariantOut = variantOut;
            var localHandled = handled;

            ErrorReporting.DoWithErrorReporting(() =>
            {
                foreach (var command in _commands)
                {
                    // A command matches when cmdName equals the ProgID, a dot and its CommandName,
                    // as in ProgID.FindTab; the return leaves only the lambda, so only the first
                    // match runs and the write-back below still happens.
                    if (command != null && cmdName == _addInInstanceId + "." + command.CommandName)
                    {
                        command.Exec(cmdName, executeOption, ref localVariantIn, ref localVariantOut, ref localHandled);
                        return;
                    }
                }
            });

            variantOut = localVariantOut;
            handled = localHandled;
        }

        public void QueryStatus(string cmdName, vsCommandStatusTextWanted neededText, ref vsCommandStatus statusOption, ref object commandText)
        {
            var localStatusOption = statusOption;
            var localCommandText = commandText;

            ErrorReporting.DoWithErrorReporting(() =>
            {
                foreach (var command in _commands)
                {
                    if (command != null && cmdName == _addInInstanceId + "." + command.CommandName)
                    {
                        command.QueryStatus(cmdName, neededText, ref localStatusOption, ref localCommandText);
                        return;
                    }
                }
            });

            statusOption = localStatusOption;
            commandText = localCommandText;
        }
    }
}
