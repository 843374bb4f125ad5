// The start: does the host's part and no more. It loads the plug-in into the SSMS stand-in
// (stubs/Host), performs the user's acts given on the command line, then closes SSMS.
using System;
using System.IO;
using System.Linq;
using log4net.Config;
using SsmsStandIn;
using ZalriLio.SqlPrompt.Metadata;
using ZalriLio.SqlPrompt.Metadata.Options;
using ZalriLio.SQLQueryKeeper;
using ZalriLio.SQLQueryKeeper.Commands;

namespace Example
{
    /// <summary>The plug-in as the loading program subclasses it, with the host's pieces handed in.</summary>
    public sealed class ExampleConnect : Connect
    {
        /// <summary>
        /// Each host-facing piece is built around the same SsmsHost; the DocumentOpener factory
        /// ignores its service source and uses only the host and tab watcher.
        /// </summary>
        public ExampleConnect(SsmsHost host, ITabMagicOptions options, ILicence licence, TabHistoryCommandHandler commandHandler)
            : base(options,
                   new Initialization(options, licence, new KeyboardFocusController(), commandHandler),
                   commandHandler,
                   new DoNothingPasswordPopulator(),
                   new ConnectionInfoRetriever(host),
                   new DatabaseConnectionCreator(host),
                   new ConnectionInfoReaderWriter(),
                   new WindowConnector(host),
                   new ShellWrapper(host),
                   (serviceSource, tabWatcher) => new DocumentOpener(host, tabWatcher))
        {
        }
    }

    public static class Program
    {
        /// <summary>
        /// Acts are run left to right; n in switch and close is a 1-based tab position.
        /// </summary>
        private const string Usage = "usage: Example.exe <database folder> [open[=text] | type=text | run | save=path | switch=n | close[=n]]...";

        public static int Main(string[] args)
        {
            // Exit code 2 means bad arguments, both here and for an unknown act.
            if (args.Length < 1)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            // log4net is set up with its basic console configuration so the plug-in's logging
            // shows.
            BasicConfigurator.Configure();
            var folder = Path.GetFullPath(args[0]);
            // The saved-tab database lives in the given folder, so runs against the same folder
            // share saved tabs.
            var options = new TabMagicOptions { DatabaseFilePath = Path.Combine(folder, "SavedTabs.db") };
            var licence = new RefusingLicence();
            var host = new SsmsHost(folder);
            var connect = new ExampleConnect(host, options, licence, new TabHistoryCommandHandler(options, licence));

            // The plug-in is initialised and told startup is complete before any act, as the host
            // would do.
            connect.Initialize(host.Dte, host.AddIn);
            connect.OnStartupComplete(new NoColorer());
            foreach (var act in args.Skip(1))
            {
                var name = act.Split('=')[0];
                // Only the first '=' splits; save=a=b gives name save and value a=b, and an act
                // without '=' has a null value.
                var value = act.Contains('=') ? act.Substring(name.Length + 1) : null;
                switch (name)
                {
                    case "open": host.OpenQueryTab(value ?? ""); break;
                    case "type": host.Type(value); break;
                    case "run": host.RunQuery(); break;
                    case "save": host.SaveAs(Path.GetFullPath(value)); break;
                    case "switch": host.SwitchTo(host.Tabs[int.Parse(value) - 1]); break;
                    case "close": host.Close(value == null ? host.ActiveTab : host.Tabs[int.Parse(value) - 1]); break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
                // After each act the tab captions are printed in order, the active one prefixed
                // with '*'.
                Console.WriteLine($"{act}: {string.Join(", ", host.Tabs.Select(tab => tab == host.ActiveTab ? "*" + tab.Caption : tab.Caption))}");
            }
            // SSMS is closed before the plug-in gets its shutdown and uninitialise calls.
            host.CloseSsms();
            connect.OnBeginShutdown();
            connect.Uninitialize();
            Console.WriteLine("SSMS closed");
            return 0;
        }
    }
}
