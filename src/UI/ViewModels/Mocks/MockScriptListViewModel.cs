/*
 * Stands in for the tab list with fixed data: five sample IScriptViewModel rows and a selected
 * row. The rows are exposed under the same DocumentCollectionView name as the real list, but as a
 * plain array with no grouping view, filtering, search or commands. The samples include a starred
 * closed tab, an open tab with a long name, rows with and without a connection colour and
 * environment, and four different grouping keys, so the main row variants each appear at least
 * once.
 */
using System.Collections.Generic;
using System.Linq;
using ZalriLio.SqlPrompt.Metadata.UI;

namespace ZalriLio.SQLQueryKeeper.UI.ViewModels.Mocks
{
    class MockScriptListViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds whichever row was last assigned; nothing else here changes it.
        /// </summary>
        private IScriptViewModel _selectedScript;

        public MockScriptListViewModel()
        {
            // Selects the first sample row at construction. DocumentCollectionView builds a new
            // array each time it is read, so this selected object is not the same instance as any
            // row returned by a later read.
            SelectedScript = DocumentCollectionView.First();
        }

        /// <summary>
        /// Expression-bodied, so every read allocates five new MockScriptViewModel objects. Callers
        /// that compare rows by reference find no match across reads, and changes made to one
        /// read's rows are lost on the next read.
        /// </summary>
        public IEnumerable<IScriptViewModel> DocumentCollectionView => new[]
                                                                        {
                                                                            new MockScriptViewModel
                                                                            {
                                                                                // LastClosed is display text assigned as it stands
                                                                                // and never parsed, so its date form is exactly what
                                                                                // a bound view shows. The commands stay null, and
                                                                                // Database stays null because its setter is private.
                                                                                FileName = "SQLQuery1",
                                                                                IsOpen = false,
                                                                                LastClosed = "11//02/2013",
                                                                                ScriptText = "Select * from Banana",
                                                                                ServerDisplayName = "(local)",
                                                                                GroupingKey = "Today",
                                                                                Starred = true,
                                                                            },
                                                                            new MockScriptViewModel
                                                                            {
                                                                                FileName = "Really long name. This one is a really long one",
                                                                                IsOpen = true,
                                                                                LastClosed = "11//02/2013",
                                                                                ScriptText = "Select * from Banana",
                                                                                ServerDisplayName = "(local)",
                                                                                GroupingKey = "Today",
                                                                            },
                                                                            new MockScriptViewModel
                                                                            {
                                                                                FileName = "SQLQuery1",
                                                                                IsOpen = false,
                                                                                LastClosed = "11//02/2013",
                                                                                ScriptText = "Select * from Banana",
                                                                                ServerDisplayName = "(local)",
                                                                                ConnectionColor = "Red",
                                                                                ConnectionName = "Production",
                                                                                GroupingKey = "Yesterday",
                                                                            },
                                                                            new MockScriptViewModel
                                                                            {
                                                                                FileName = "SQLQuery1",
                                                                                IsOpen = true,
                                                                                LastClosed = "11//02/2013",
                                                                                ScriptText = "Select * from Banana",
                                                                                ServerDisplayName = "(local)",
                                                                                ConnectionColor = "Green",
                                                                                ConnectionName = "Development",
                                                                                GroupingKey = "This Week",
                                                                            },
                                                                            new MockScriptViewModel
                                                                            {
                                                                                FileName = "SQLQuery1",
                                                                                IsOpen = true,
                                                                                LastClosed = "11//02/2013",
                                                                                ScriptText = "Select * from Banana",
                                                                                ServerDisplayName = "(local)",
                                                                                ConnectionColor = "Green",
                                                                                ConnectionName = "Development",
                                                                                GroupingKey = "Last Week",
                                                                            },
                                                                        };




        /// <summary>
        /// The setter uses SetField, so a notification is raised when a different row is assigned.
        /// </summary>
        public IScriptViewModel SelectedScript
        {
            get
            {
                return _selectedScript;
            }
            set
            {
                SetField(ref _selectedScript, value, "SelectedScript");
            }
        }
    }
}
