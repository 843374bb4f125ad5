using System;
using System.Linq;
using EnvDTE;
using SsmsStandIn;
using Xunit;
using ZalriLio.SqlPrompt.Metadata.Options;
using static Tests.StoreHelpers;

namespace Tests
{
    public class CommandTests
    {
        private const string FindTab = SsmsHost.ProgId + ".FindTab";
        private const string TabHistory = SsmsHost.ProgId + ".RecentlyShownTabs";

        /// <summary>
        /// Starting from Unsupported|Latched shows whether QueryStatus wrote anything: a name the
        /// handler does not own, such as the unprefixed "FindTab" below, comes back with that value
        /// unchanged.
        /// </summary>
        private static vsCommandStatus Status(Session session, string command)
        {
            var status = vsCommandStatus.vsCommandStatusUnsupported | vsCommandStatus.vsCommandStatusLatched;
            object text = null;
            session.Connect.QueryStatus(command, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
            return status;
        }

        [Fact]
        public void TheCommandsAreMadeOnceDispatchedByNameAndGatedByTheLicenceAndOptions()
        {
            var options = new TabMagicOptions { DatabaseFilePath = NewDatabasePath() };
            var session = new Session(options);
            var shown = 0;
            session.CommandHandler.CreateCommands(session.Host.AddIn, () => shown++, () => shown++);
            // The second call must add nothing, because the Single() checks below fail if a second
            // toolbar or button was made.
            session.CommandHandler.CreateCommands(session.Host.AddIn, () => shown++, () => shown++);

            Assert.Equal("Global::Ctrl+Shift+X", session.Host.Commands[FindTab]["Bindings"]);
            Assert.Contains(TabHistory, session.Host.Commands.Keys);
            var bar = session.Host.CommandBars.Single();
            // Making the toolbar also sets the ShownZalriLioToolbar option to true.
            Assert.Equal(("ZalriLio", true, true), (bar["Name"], bar["Visible"], options.ShownZalriLioToolbar));
            var button = session.Host.Buttons.Single();
            Assert.Equal(("Tab History", "View tab history", true), (button["Caption"], button["TooltipText"], button["Visible"]));

            Assert.Equal(vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported, Status(session, FindTab));
            // The history command is supported but reported invisible, while FindTab is enabled.
            Assert.Equal(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusInvisible, Status(session, TabHistory));
            Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported | vsCommandStatus.vsCommandStatusLatched, Status(session, "FindTab"));
            object variantIn = null, variantOut = null;
            var handled = false;
            // Running both commands leaves shown at 0, so Exec calls neither of the callbacks
            // given to CreateCommands here.
            session.Connect.Exec(FindTab, vsCommandExecOption.vsCommandExecOptionDoDefault, ref variantIn, ref variantOut, ref handled);
            session.Connect.Exec(TabHistory, vsCommandExecOption.vsCommandExecOptionDoDefault, ref variantIn, ref variantOut, ref handled);
            Assert.Equal(0, shown);

            // Switching Enabled off takes effect with no further call: the button is hidden and
            // FindTab drops to plain Unsupported.
            options.Enabled = false;
            Assert.Equal(false, button["Visible"]);
            Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported, Status(session, FindTab));

            // After Close the commands are removed, and turning Enabled back on no longer shows
            // the button, so the session stops following option changes.
            session.Close();
            Assert.DoesNotContain(FindTab, session.Host.Commands.Keys);
            options.Enabled = true;
            Assert.Equal(false, button["Visible"]);
        }
    }
}
