/*
 * Presents one DocumentSnapshot as a row of the tab history. At construction it copies the open,
 * close-time and starred state, turns the stored close time into local time and a grouping bucket,
 * reads the server and database from the XML connection string, and asks the colorer for a colour
 * and an environment name. Open, close, remove, rename and star actions are delegates supplied by
 * the owner; the few setters here only keep the displayed state and its notifications in step.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using ZalriLio.SqlPrompt.Metadata;
using ZalriLio.SqlPrompt.Metadata.Options;
using ZalriLio.SqlPrompt.Metadata.UI;
using ZalriLio.SqlPrompt.Metadata.TabHistory;

namespace ZalriLio.SQLQueryKeeper.UI.ViewModels
{
    public class ScriptViewModel : ViewModelBase, IScriptViewModel
    {
        private readonly ITabMagicOptions _options;
        /// <summary>
        /// Name, contents, path and connection string are read from the snapshot. Open state, close
        /// time and starred state are copies, and the owner keeps them in step by setting both.
        /// </summary>
        private readonly DocumentSnapshot _documentSnapshot;
        private bool _isOpen;
        /// <summary>
        /// Local close time used for display and grouping; reset to now when IsOpen turns false.
        /// </summary>
        private DateTime _lastClosed;
        private bool _fileNameIsInEditMode;
        private readonly Action<string> _rename;
        /// <summary>
        /// Number of ConnectionInformation elements in the connection XML; more than one makes the
        /// colour lookup use the display name.
        /// </summary>
        private int _serverConnectionCount;
        private bool _starred;

        public ICommand OpenScriptCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }
        public ICommand RemoveCommand { get; private set; }
        public ICommand RemoveOlderCommand { get; private set; }
        public ICommand ToggleStarredCommand { get; }
        public bool ShowOpenInSSMS => true;

        /// <summary>
        /// Each read returns a new command that only switches the name into edit mode; the rename
        /// itself happens when FileName is assigned.
        /// </summary>
        public ICommand RenameCommand => new RelayCommand(() => FileNameIsInEditMode = true);

        public string ConnectionColor { get; private set; }
        public string ConnectionName { get; private set; }
        private string ServerName { get; set; }
        public string ServerDisplayName { get; private set; }
        public string Database { get; private set; }
        public bool FileNameIsInEditMode
        {
            get => _fileNameIsInEditMode;
            set => SetField(ref _fileNameIsInEditMode, value, "FileNameIsInEditMode");
        }

        public string FileName
        {
            get => _documentSnapshot.Name;
            set
            {
                // The owner's rename delegate does the work. FileName, IsOpen and LastClosed are
                // then all re-announced so bindings reread them.
                _rename(value);
                RaisePropertyChanged("FileName");
                RaisePropertiesChanged("IsOpen", "LastClosed");
            }
        }

        public string Path
        {
            get
            {
                // Null unless the user picked the path, so unsaved tabs show no path.
                return _documentSnapshot.IsUserChosenPath ? _documentSnapshot.Path : null;
            }
        }

        public string SearchText { get; private set; }

        public string ScriptText
        {
            get
            {
                string text = _documentSnapshot.GetContents();
                // Null or empty contents show a placeholder.
                if (string.IsNullOrEmpty(text))
                {
                    return "-- (empty)";
                }

                // This marker text stands for contents over the size limit and is replaced by a
                // message that names the limit.
                if (text == DocumentSnapshot.LargeDocumentContents)
                {
                    int maxContentsSize = _options.MaximumQuerySize;
                    string sizeText;
                    // Limits of 1024*1024 or more show whole MB and smaller ones show whole KB,
                    // rounding down: a limit of 1,572,864 shows 1MB and 524,288 shows 512KB.
                    if (maxContentsSize >= 1024 * 1024) sizeText = string.Format("{0}MB", maxContentsSize / (1024 * 1024));
                    else sizeText = string.Format("{0}KB", maxContentsSize / 1024);

                    return string.Format("-- (tab is larger than the current limit of {0})", sizeText);
                }

                return text;
            }
        }

        public string LastClosed
        {
            get
            {
                // An open tab shows no close time.
                if (IsOpen)
                    return "Currently open";

                // A tab closed today shows only the time; older ones also show the date.
                if (_lastClosed.Date == DateTime.Today)
                    return string.Format("Last closed: {0}", _lastClosed.ToShortTimeString());

                return string.Format("Last closed: {0} {1}", _lastClosed.ToShortDateString(), _lastClosed.ToShortTimeString());
            }
        }

        public DateTime LastClosedUTCTime => _documentSnapshot.LastClosed;

        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                SetField(ref _isOpen, value, "IsOpen");
                // Closing stamps the local close time as now and raises LastClosed. Opening keeps
                // the previous stamp, and GroupingKey is not recalculated in either case.
                if (!value)
                {
                    SetField(ref _lastClosed, DateTime.Now, "LastClosed");
                }
            }
        }

        public string GroupingKey { get; }

        public bool Starred
        {
            get => _starred;
            set => SetField(ref _starred, value, "Starred");
        }

        /// <summary>
        /// Used by the list to find the same document again after a new search creates new rows.
        /// </summary>
        internal long Id => _documentSnapshot.DocumentId;

        internal ScriptViewModel(
            DocumentSnapshot documentSnapshot,
            ICommand openScriptCommand,
            Action<string> rename,
            ICommand closeCommand,
            ICommand removeCommand,
            ICommand removeOlderCommand,
            string searchText,
            ITabHistoryColorer tabColorer,
            ITabMagicOptions options,
            HistoricDateTimeBucketer bucketer, 
            ICommand toggleStarredCommand)
        {
            _documentSnapshot = documentSnapshot;
            OpenScriptCommand = openScriptCommand;
            _rename = rename;
            CloseCommand = closeCommand;
            RemoveCommand = removeCommand;
            RemoveOlderCommand = removeOlderCommand;
            _options = options;
            SearchText = searchText ?? string.Empty;
            // The initial state is copied from the snapshot, and the close time is converted to
            // local time.
            _isOpen = documentSnapshot.IsOpen;
            _lastClosed = documentSnapshot.LastClosed.ToLocalTime();
            Starred = documentSnapshot.Starred;
            ToggleStarredCommand = toggleStarredCommand;
            // Bucketed on the local close time with the bucketer shared by the whole search.
            GroupingKey = bucketer.CalculateBucket(_lastClosed);
            // Must run before the colour lookup, which needs the server, display name, database
            // and connection count that this call fills in.
            SetServerAndDatabaseName();

            if (tabColorer != null)
            {
                // With two or more ConnectionInformation entries, the group or display name is
                // used; otherwise the single server name is used. When the colorer is null, colour
                // and environment stay null.
                var server = _serverConnectionCount > 1 ? ServerDisplayName : ServerName;
                ConnectionColor = tabColorer.GetColor(server, Database);
                ConnectionName = tabColorer.GetEnvironmentName(server, Database);
            }
        }

        private void SetServerAndDatabaseName()
        {
            try
            {
                // No connection string means a disconnected tab, and the server names stay null.
                if (string.IsNullOrEmpty(_documentSnapshot.ConnectionString))
                {
                    Database = "Disconnected";
                    _serverConnectionCount = 0;
                    return;
                }

                var xdoc = XDocument.Parse(_documentSnapshot.ConnectionString);

                const string groupElementName = "UIConnectionGroupInfo";
                // A connection group's Name attribute takes precedence over the first DisplayName
                // element; any element that is absent yields null.
                if (xdoc.Descendants(groupElementName).Any())
                {
                    ServerDisplayName = (string)xdoc.Descendants(groupElementName).FirstOrDefault().Attribute("Name");
                }
                else
                {
                    ServerDisplayName = xdoc.Descendants("DisplayName").Select(x => x.Value).FirstOrDefault();
                }

                ServerName = xdoc.Descendants("ServerName").Select(x => x.Value).FirstOrDefault();
                Database = xdoc.Descendants("DATABASE").Select(x => x.Value).FirstOrDefault();
                // Counted for the server choice made in the constructor.
                _serverConnectionCount = xdoc.Descendants("ConnectionInformation").Count();
            }
            catch (Exception)
            {
                // Malformed XML is treated the same as having no connection.
                Database = "Disconnected";
                _serverConnectionCount = 0;
            }
        }
    }
}
