/*
 * Read-only text area that shows a script; ScriptFilterViewModel holds the search state it is shown with.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalriLio.SQLQueryKeeper.UI.Controls
{
    /// <summary>
    /// Shows text for reading and scrolling only; typing and undo are turned off.
    /// </summary>
    public class SearchEditor : TextBox
    {
        public static readonly DependencyProperty ScriptFilterViewModelProperty =
            DependencyProperty.Register(nameof(ScriptFilterViewModel), typeof(object), typeof(SearchEditor));

        public SearchEditor()
        {
            IsReadOnly = true;
            // Undo history is not kept, as the text is never edited.
            IsUndoEnabled = false;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        public object ScriptFilterViewModel
        {
            get => GetValue(ScriptFilterViewModelProperty);
            set => SetValue(ScriptFilterViewModelProperty, value);
        }
    }
}
