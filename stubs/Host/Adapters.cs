// Stand-ins for the SSMS-specific pieces that the loading program hands to Connect: each answers
// from the SSMS stand-in (SsmsHost) what SSMS itself would answer.
using System;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using ZalriLio.SqlPrompt.Metadata;
using ZalriLio.SqlPrompt.Metadata.TabHistory;
using ZalriLio.SQLPrompt.CommonUI.Wpf;
using ZalriLio.SQLQueryKeeper;
using Window = EnvDTE.Window;

namespace SsmsStandIn
{
    public sealed class ShellWrapper : IShellWrapper
    {
        private readonly SsmsHost _host;

        public ShellWrapper(SsmsHost host) => _host = host;

        public IVsWindowFrame GetWindowFrame(string filePath) => _host.Tabs.FirstOrDefault(tab => tab.FullName == filePath)?.Frame;

        public IVsTextView GetTextView(IVsWindowFrame windowFrame) => _host.Tabs.FirstOrDefault(tab => tab.Frame == windowFrame)?.TextView;

        public IVsUIHierarchy GetWindowHierarchy(string filePath) => (IVsUIHierarchy)_host.ExternalFilesProject;
    }

    /// <summary>The connection group of a tab, as the SSMS editor holds it.</summary>
    public sealed class ConnectionInfoRetriever : IConnectionInfoRetriever
    {
        private readonly SsmsHost _host;

        public ConnectionInfoRetriever(SsmsHost host) => _host = host;

        public ZalrilioUIConnectionGroupInfo GetConnectionInfo(IVsTextView textView) => _host.Tabs.FirstOrDefault(tab => tab.TextView == textView)?.Connection;
    }

    /// <summary>Puts a connection group, and its open connection, on a tab.</summary>
    public sealed class WindowConnector : IWindowConnector
    {
        private readonly SsmsHost _host;

        public WindowConnector(SsmsHost host) => _host = host;

        public (bool Success, string Message) Connect(Window window, ZalrilioUIConnectionGroupInfo connectionInfo, IDbConnection connection)
        {
            var tab = _host.Tabs.FirstOrDefault(t => t.Window == window);
            if (tab == null)
                return (false, "No such window");
            tab.Connection = connectionInfo;
            tab.OpenConnection = connection;
            return (true, null);
        }
    }

    /// <summary>Connections that open only to the servers the SSMS stand-in knows.</summary>
    public sealed class DatabaseConnectionCreator : IDatabaseConnectionCreator
    {
        private readonly SsmsHost _host;

        public DatabaseConnectionCreator(SsmsHost host) => _host = host;

        public IDbConnection GetConnectionFrom(ZalrilioUIConnectionInfo info)
        {
            var state = ConnectionState.Closed;
            // Only State, Open and Dispose are modelled. Open never touches a network: it succeeds
            // for a server name in the host's KnownServers and throws otherwise. Close,
            // ConnectionString and the other IDbConnection members throw NotSupportedException,
            // although any real connection supports them.
            return new ComObject(typeof(IDbConnection))
                .Get("State", () => state)
                .Do("Open", _ => state = _host.KnownServers.Contains(info.ServerName) ? ConnectionState.Open : throw new InvalidOperationException("Cannot reach server " + info.ServerName))
                .Do("Dispose", _ => state = ConnectionState.Closed)
                .As<IDbConnection>();
        }
    }

    /// <summary>Writes and reads one ConnectionInformation element, as SSMS stores a connection.</summary>
    public sealed class ConnectionInfoReaderWriter : IUIConnectionInfoStreamReaderWriter
    {
        public void SaveToStream(ZalrilioUIConnectionInfo connectionInfo, XmlWriter writer, bool savePassword)
        {
            new XElement("ConnectionInformation",
                new XElement("ServerType", connectionInfo.ServerType),
                new XElement("ServerName", connectionInfo.ServerName),
                new XElement("DisplayName", connectionInfo.DisplayName),
                new XElement("AuthenticationType", connectionInfo.AuthenticationType),
                new XElement("UserName", connectionInfo.UserName),
                savePassword ? new XElement("Password", connectionInfo.Password) : null,
                new XElement("AdvancedOptions", connectionInfo.AdvancedOptions.Select(option => new XElement(option.Name, option.Value))))
                .WriteTo(writer);
        }

        public ZalrilioUIConnectionInfo LoadFromStream(XmlReader reader)
        {
            reader.MoveToContent();
            var element = (XElement)XNode.ReadFrom(reader);
            var info = new ZalrilioUIConnectionInfo
            {
                ServerType = Guid.Parse((string)element.Element("ServerType")),
                ServerName = (string)element.Element("ServerName"),
                DisplayName = (string)element.Element("DisplayName"),
                AuthenticationType = (int)element.Element("AuthenticationType"),
                UserName = (string)element.Element("UserName"),
                Password = (string)element.Element("Password"),
            };
            foreach (var option in element.Element("AdvancedOptions")?.Elements() ?? Enumerable.Empty<XElement>())
                info.AddAdvancedOption(option.Name.LocalName, option.Value);
            return info;
        }
    }

    /// <summary>Opens a stored tab in SSMS, telling the tab watcher first which snapshot it is.</summary>
    public sealed class DocumentOpener : IDocumentOpener
    {
        private readonly SsmsHost _host;
        private readonly ITabWatcher _tabWatcher;

        public DocumentOpener(SsmsHost host, ITabWatcher tabWatcher)
        {
            _host = host;
            _tabWatcher = tabWatcher;
        }

        public void OpenDocumentDisconnected(DocumentSnapshot document)
        {
            _tabWatcher.BeforeOpenDocument(document);
            _host.OpenFile(document.Path, document.Name);
        }
    }

    /// <summary>The licence: this stand-in always refuses, and never changes.</summary>
    public sealed class RefusingLicence : ILicence
    {
        public bool Enabled => false;

        public event Action LicenseChanged
        {
            add { }
            remove { }
        }
    }

    /// <summary>Tab colouring as SSMS gives it with no colours set up: none.</summary>
    public sealed class NoColorer : ITabHistoryColorer
    {
        public string GetColor(string server, string database) => null;

        public string GetEnvironmentName(string server, string database) => null;
    }

    public sealed class KeyboardFocusController : IWpfKeyboardFocusController
    {
        public void TakeFocus(IntPtr windowHandle)
        {
        }

        public void ReleaseFocus()
        {
        }
    }
}
