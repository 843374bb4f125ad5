// Stand-in for SSMS, the host program: not rebuilt, a plain model of the parts the plug-in reaches
// (the DTE object and its events, commands and command bars, the solution and external-files
// services, query tabs), with the user's acts firing the events SSMS fires.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.Shell.Interop;
using ZalriLio.SQLQueryKeeper;
using IServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace SsmsStandIn
{
    public sealed class SsmsHost
    {
        public const string ProgId = "ZalriLio.SQLQueryKeeper.Connect";
        private const string QueryExecuteGuid = "{52692960-56BC-4989-B5D3-94C47A513E8D}";
        private const int QueryExecuteId = 1;

        private readonly ComObject _documentEvents = new ComObject(typeof(DocumentEvents));
        private readonly ComObject _queryExecuteEvents = new ComObject(typeof(CommandEvents));
        private readonly ComObject _windowEvents = new ComObject(typeof(WindowEvents));
        private readonly ComObject _solutionEvents = new ComObject(typeof(SolutionEvents));
        private readonly Dictionary<uint, IVsSolutionEvents> _solutionSinks = new Dictionary<uint, IVsSolutionEvents>();
        private uint _lastCookie;
        private int _queryCount;

        public SsmsHost(string tempFolder, string commandLineArguments = "")
        {
            TempFolder = tempFolder;
            CommandLineArguments = commandLineArguments;

            // AddNamedCommand2 uses only the name and button text and ignores the tooltip, bitmap,
            // status and style arguments that the real DTE applies.
            var commands = new ComObject(typeof(Commands2), typeof(Commands))
                .On("Item", args => Commands.TryGetValue((string)args[0], out var command) ? command.Proxy : throw new ArgumentException("No command named " + args[0]))
                .On("AddNamedCommand2", args => AddCommand(ProgId + "." + args[1], (string)args[2]).Proxy);
            AddCommand("Query.Execute", "Execute", QueryExecuteGuid, QueryExecuteId);
            var commandBars = new ComObject(typeof(CommandBars))
                .On("GetEnumerator", _ => CommandBars.Select(bar => bar.Proxy).ToList().GetEnumerator())
                .On("Add", args => AddCommandBar((string)args[0]));
            // A CommandEvents object asked for any command other than Query.Execute is a fresh
            // object that nothing ever fires, whereas the real DTE raises events for every command
            // it is asked about.
            var events = new ComObject(typeof(Events))
                .On("get_DocumentEvents", _ => _documentEvents.Proxy)
                .On("get_CommandEvents", args => (string)args[0] == QueryExecuteGuid && (int)args[1] == QueryExecuteId ? _queryExecuteEvents.Proxy : new ComObject(typeof(CommandEvents)).Proxy)
                .On("get_WindowEvents", _ => _windowEvents.Proxy)
                .Get("SolutionEvents", () => _solutionEvents.Proxy);
            var solution = new ComObject(typeof(Solution)).Property("Saved", false);
            var vsSolution = new ComObject(typeof(IVsSolution))
                .On("AdviseSolutionEvents", args =>
                {
                    _solutionSinks[++_lastCookie] = (IVsSolutionEvents)args[0];
                    args[1] = _lastCookie;
                    return 0;
                })
                .On("UnadviseSolutionEvents", args => _solutionSinks.Remove((uint)args[0]) ? 0 : -1);
            ExternalFilesProject = new ComObject(typeof(IVsProject), typeof(IVsUIHierarchy)).Proxy;
            var externalFilesManager = new ComObject(typeof(IVsExternalFilesManager)).On("GetExternalFilesProject", args =>
            {
                args[0] = ExternalFilesProject;
                return 0;
            });
            var services = new Dictionary<Guid, ComObject>
            {
                [typeof(IVsSolution).GUID] = vsSolution,
                [typeof(IVsExternalFilesManager).GUID] = externalFilesManager,
            };
            // FileName returns an empty string here, while the real DTE gives the full path of the
            // host executable.
            Dte = new ComObject(typeof(DTE), typeof(DTE2), typeof(IServiceProvider))
                .Get("CommandLineArguments", () => CommandLineArguments)
                .Get("FileName", () => "")
                .Get("ActiveDocument", () => ActiveTab?.Document)
                .Get("Solution", () => solution.Proxy)
                .Get("Events", () => events.Proxy)
                .Get("Commands", () => commands.Proxy)
                .Get("CommandBars", () => commandBars.Proxy)
                .On("QueryService", args =>
                {
                    // Unlike a real IServiceProvider, this ignores the interface id in the second
                    // argument and always hands back the service's IUnknown pointer. For an
                    // unknown service it still returns 0, with a zero pointer, instead of a
                    // failing HRESULT.
                    args[2] = services.TryGetValue((Guid)args[0], out var service) ? Marshal.GetIUnknownForObject(service.Proxy) : IntPtr.Zero;
                    return 0;
                })
                .As<DTE>();
            AddIn = new ComObject(typeof(AddIn)).Get("DTE", () => Dte).Get("ProgID", () => ProgId).As<AddIn>();
        }

        public DTE Dte { get; }
        public AddIn AddIn { get; }
        public string TempFolder { get; }
        public string CommandLineArguments { get; }
        public object ExternalFilesProject { get; }
        public Dictionary<string, ComObject> Commands { get; } = new Dictionary<string, ComObject>();
        public List<ComObject> CommandBars { get; } = new List<ComObject>();
        public List<ComObject> Buttons { get; } = new List<ComObject>();
        public List<QueryTab> Tabs { get; } = new List<QueryTab>();
        public QueryTab ActiveTab { get; private set; }
        public HashSet<string> KnownServers { get; } = new HashSet<string>();

        /// <summary>Handlers the plug-in has on the host's events, by event name.</summary>
        public int HandlerCount(string eventName) =>
            new[] { _documentEvents, _queryExecuteEvents, _windowEvents, _solutionEvents }.Sum(events => events.HandlerCount(eventName));

        public QueryTab OpenQueryTab(string text = "", ZalrilioUIConnectionGroupInfo connection = null)
        {
            _queryCount++;
            return Show(new QueryTab(this, Path.Combine(TempFolder, $"~vs{_queryCount}.sql"), $"SQLQuery{_queryCount}.sql", text) { Connection = connection });
        }

        public QueryTab OpenFile(string path, string caption)
        {
            var open = Tabs.FirstOrDefault(tab => tab.FullName == path);
            if (open == null)
                return Show(new QueryTab(this, path, caption, File.Exists(path) ? File.ReadAllText(path) : ""));
            SwitchTo(open);
            return open;
        }

        private QueryTab Show(QueryTab tab)
        {
            Tabs.Add(tab);
            _documentEvents.Fire("DocumentOpened", tab.Document);
            SwitchTo(tab);
            return tab;
        }

        public void SwitchTo(QueryTab tab)
        {
            var previous = ActiveTab;
            ActiveTab = tab;
            _windowEvents.Fire("WindowActivated", tab.Window, previous?.Window);
        }

        public void Type(string text)
        {
            ActiveTab.Text = text;
            ActiveTab.Saved = false;
        }

        /// <summary>
        /// Only AfterExecute fires and no query runs, whereas SSMS raises BeforeExecute and then
        /// AfterExecute for a real Query.Execute.
        /// </summary>
        public void RunQuery() => _queryExecuteEvents.Fire("AfterExecute", QueryExecuteGuid, QueryExecuteId, null, null);

        public void SaveAs(string path)
        {
            File.WriteAllText(path, ActiveTab.Text);
            ActiveTab.FullName = path;
            ActiveTab.Caption = Path.GetFileName(path);
            ActiveTab.Saved = true;
            _documentEvents.Fire("DocumentSaved", ActiveTab.Document);
        }

        public void Close(QueryTab tab)
        {
            if (!tab.IsOpen)
                return;
            _documentEvents.Fire("DocumentClosing", tab.Document);
            Tabs.Remove(tab);
            tab.IsOpen = false;
            if (ActiveTab == tab)
                ActiveTab = Tabs.LastOrDefault();
            _windowEvents.Fire("WindowClosing", tab.Window);
        }

        /// <summary>Closing SSMS: the solution events first, then every tab closes.</summary>
        public void CloseSsms()
        {
            // A real solution close calls OnQueryCloseSolution, OnBeforeCloseSolution and
            // OnAfterCloseSolution on each sink. Here only OnBeforeCloseSolution is sent, so no
            // sink can cancel the close.
            foreach (var sink in _solutionSinks.Values.ToList())
                sink.OnBeforeCloseSolution(null);
            _solutionEvents.Fire("BeforeClosing");
            foreach (var tab in Tabs.ToList())
                Close(tab);
        }

        private ComObject AddCommand(string name, string buttonText, string guid = null, int id = 0)
        {
            guid = guid ?? Guid.NewGuid().ToString("B");
            var command = new ComObject(typeof(Command))
                .Get("Name", () => name)
                .Get("Guid", () => guid)
                .Get("ID", () => id)
                .Property("Bindings")
                .Do("Delete", _ => Commands.Remove(name));
            command.On("AddControl", args =>
            {
                var button = new ComObject(typeof(CommandBarButton), typeof(CommandBarControl))
                    .Property("Parent", args[0])
                    .Property("Caption", buttonText)
                    .Property("BeginGroup", false)
                    .Property("TooltipText")
                    .Property("Visible", true);
                Buttons.Add(button);
                return button.Proxy;
            });
            Commands[name] = command;
            return command;
        }

        private object AddCommandBar(string name)
        {
            var bar = new ComObject(typeof(CommandBar)).Property("Name", name).Property("Visible", false);
            var controls = new ComObject(typeof(CommandBarControls)).Get("Count", () => Buttons.Count(button => button["Parent"] == bar.Proxy));
            bar.Get("Controls", () => controls.Proxy);
            CommandBars.Add(bar);
            return bar.Proxy;
        }
    }
}
