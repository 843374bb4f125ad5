/*
 * Plain IScriptViewModel with auto-properties for sample data. Nothing raises change
 * notifications, and Database has a private setter, so initialisers cannot set it and it stays
 * null.
 */
using System.Windows.Input;
using ZalriLio.SqlPrompt.Metadata.UI;


namespace ZalriLio.SQLQueryKeeper.UI.ViewModels.Mocks
{
    public class MockScriptViewModel : IScriptViewModel
    {

        public string FileName { get; set; }

        public string ScriptText { get; set; }

        public string LastClosed { get; set; }

        public bool IsOpen { get; set; }

        public bool Starred { get; set; }

        public string ServerDisplayName { get; set; }

        public string Database { get; private set; }

        public string ConnectionColor { get; set; }

        public string ConnectionName { get; set; }

        public ICommand CloseCommand { get; set; }

        public string GroupingKey { get; set; }
    }
}
