/*
 * Adds a picture-and-text button for a named command to the add-in's toolbar and runs a supplied
 * action when it is pressed. The constructor replaces any command already registered under the
 * same full name, appends the button at the end of the bar and ties the button's visibility to the
 * options' Enabled flag through PropertyChanged. QueryStatus and Exec both need the options and
 * the licence to be enabled; otherwise the command is reported supported but invisible, and Exec
 * does nothing.
 */
using System;
using System.ComponentModel;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using ZalriLio.SqlPrompt.Metadata;
using ZalriLio.SqlPrompt.Metadata.Options;

namespace ZalriLio.SQLQueryKeeper.Commands
{
    public class RecentlyClosedTabsCommand : ICommand
    {
        private const string c_CommandName = "RecentlyShownTabs";
        private readonly ITabMagicOptions _options;
        private readonly Action _executeAction;
        private readonly ILicence _license;
        private readonly CommandBarButton _actionButton;

        public string CommandName { get { return c_CommandName; } }

        public RecentlyClosedTabsCommand(AddIn addInInstance, CommandBar commandBar, ITabMagicOptions options, ILicence license, Action executeAction)
        {
            _options = options;
            _executeAction = executeAction;

            var dte2 = (DTE2)addInInstance.DTE;
            _license = license;
            var commands = dte2.Commands as Commands2;

            try
            {
                // A lookup or delete that throws is ignored, so registering works whether or not
                // an earlier command remains.
                var existingCommand = commands.Item(addInInstance.ProgID + "." + CommandName);
                existingCommand.Delete();
            }
            catch (Exception) { }

            object[] contextGUIDS = new object[1];
            var command = commands.AddNamedCommand2(addInInstance, CommandName, "Tab History", "", true, 0, ref contextGUIDS,
                    (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled,
                    (int)vsCommandStyle.vsCommandStylePictAndText,
                    vsCommandControlType.vsCommandControlTypeButton);

            // GetNextPosition returns one past the current control count, which places this button
            // last on the bar.
            _actionButton = (CommandBarButton)command.AddControl(commandBar.VsCommandBar, commandBar.GetNextPosition());
            _actionButton.BeginGroup = false;
            _actionButton.TooltipText = "View tab history";
            _actionButton.Visible = _options.Enabled;

            _options.PropertyChanged += OptionsChanged;
        }

        public void QueryStatus(string cmdName, vsCommandStatusTextWanted neededText, ref vsCommandStatus statusOption, ref object commandText)
        {
            if (_options.Enabled && _license.Enabled)
            {
                statusOption = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
            }
            else
            {
                statusOption = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusInvisible;
            }
        }

        public void Exec(string cmdName, vsCommandExecOption executeOption, ref object variantIn, ref object variantOut, ref bool handled)
        {
            if (_options.Enabled == false || _license.Enabled == false)
                return;

            _executeAction.Invoke();
        }

        private void OptionsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change named Enabled shows or hides the button; other option changes are
            // ignored.
            if (e.PropertyName == "Enabled")
            {
                _actionButton.Visible = _options.Enabled;
            }
        }

        public void Dispose()
        {
            try
            {
                // Unsubscribing stops the options object from calling back into this command after
                // it is released.
                _options.PropertyChanged -= OptionsChanged;
            }
            catch { }
        }
    }
}
