/*
 * Registers a named command with a global keyboard binding and runs a supplied action when the IDE
 * executes it. The constructor deletes any command left under the same full name before adding it
 * again, and Dispose deletes it once more. QueryStatus reports availability from the options'
 * Enabled flag alone, while Exec also requires the licence to be enabled before invoking the
 * action.
 */
using System;
using EnvDTE;
using EnvDTE80;
using ZalriLio.SqlPrompt.Metadata;
using ZalriLio.SqlPrompt.Metadata.Options;

namespace ZalriLio.SQLQueryKeeper.Commands
{
    public class FindTabCommand : ICommand
    {
        private readonly DTE2 _dte;
        private readonly AddIn _addInInstance;
        private readonly Action _executeAction;
        private readonly ITabMagicOptions _options;
        private readonly ILicence _license;

        private const string c_CommandNameSuffix = "FindTab";

        public FindTabCommand(AddIn addInInstance, ITabMagicOptions options, ILicence license, Action executeAction)
        {
            _dte = (DTE2)addInInstance.DTE;
            _addInInstance = addInInstance;
            _executeAction = executeAction;
            _options = options;
            _license = license;

            TryRemoveExistingCommand();

            // The Global scope lets Ctrl+Shift+X fire wherever focus is in the IDE.
            const string bindings = "Global::Ctrl+Shift+X";
            object[] contextGUIDS = new object[1];
            // Adding the two status flags equals combining them, since they are separate bits.
            var command = ((Commands2)_dte.Commands).AddNamedCommand2(_addInInstance, c_CommandNameSuffix, "", "", true, 0, ref contextGUIDS,
                    (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled, (int)vsCommandStyle.vsCommandStylePict, vsCommandControlType.vsCommandControlTypeButton);

            command.Bindings = bindings;
        }

        private void TryRemoveExistingCommand()
        {
            try
            {
                // The full name is the add-in's ProgID, a dot and the suffix, the same form the
                // handler matches in Exec and QueryStatus; a lookup or delete that throws is
                // ignored, so a first run with no earlier command still proceeds.
                var existingCommand = _dte.Commands.Item(_addInInstance.ProgID + "." + c_CommandNameSuffix);
                existingCommand.Delete();
            }
            catch (Exception)
            {
            }
        }

        public void QueryStatus(string cmdName, vsCommandStatusTextWanted neededText, ref vsCommandStatus statusOption, ref object commandText)
        {
            if (_options.Enabled)
            {
                statusOption = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
            }
            else
            {
                statusOption = vsCommandStatus.vsCommandStatusUnsupported;
            }
        }

        public void Exec(string cmdName, vsCommandExecOption executeOption, ref object variantIn, ref object variantOut, ref bool handled)
        {
            if (_options.Enabled == false || _license.Enabled == false)
                return;

            _executeAction.Invoke();
        }

        public string CommandName { get { return c_CommandNameSuffix; } }

        public void Dispose()
        {
            try
            {
                TryRemoveExistingCommand();
            }
            catch { }
        }
    }
}
