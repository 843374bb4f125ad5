/*
 * Finds or creates the add-in's own top-docked IDE toolbar by a fixed name and exposes it so
 * command buttons can be appended to it. The constructor resolves the bar at once, so VsCommandBar
 * is set before any caller asks for a position. The options object records that a newly created
 * bar has been shown once.
 */
using System;
using System.Linq;
using EnvDTE;
using Microsoft.VisualStudio.CommandBars;
using ZalriLio.SqlPrompt.Metadata.Options;

namespace ZalriLio.SQLQueryKeeper.Commands
{
    public class CommandBar : IDisposable
    {
        private const string CommandBarName = "ZalriLio";
        private readonly ITabMagicOptions _configuration;
        public Microsoft.VisualStudio.CommandBars.CommandBar VsCommandBar { get; private set; }

        public CommandBar(DTE dte, ITabMagicOptions configuration)
        {
            _configuration = configuration;

            CommandBars allTheBars = dte.CommandBars as CommandBars;
            VsCommandBar = GetOrCreateToolBar(allTheBars);
        }

        private Microsoft.VisualStudio.CommandBars.CommandBar GetOrCreateToolBar(CommandBars allTheBars)
        {
            // SingleOrDefault returns null when no bar has this name and throws if two bars do.
            var foundCommandBar = allTheBars.Cast<object>().SingleOrDefault(commandBar => ((Microsoft.VisualStudio.CommandBars.CommandBar) commandBar).Name == CommandBarName) as Microsoft.VisualStudio.CommandBars.CommandBar;
            if (foundCommandBar != null)
            {
                return foundCommandBar;
            }
            Microsoft.VisualStudio.CommandBars.CommandBar newCommandBar = allTheBars.Add(CommandBarName, MsoBarPosition.msoBarTop, null, false);

            // Only the first creation forces the bar visible; the flag is then saved as true.
            if (_configuration.ShownZalriLioToolbar == false)
            {
                _configuration.ShownZalriLioToolbar = true;
                newCommandBar.Visible = true;
            }

            return newCommandBar;
        }

        public int GetNextPosition()
        {
            // Count + 1 places the next control after the last one: with three controls this
            // returns 4.
            return VsCommandBar.Controls.Count + 1;
        }

        public void Dispose()
        {
            VsCommandBar = null;
        }
    }
}
