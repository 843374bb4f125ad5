/*
 * Backs a control whose XAML shows Text in a TextBlock and swaps to a TextBox while IsInEditMode
 * is true. The TextBox is bound one way, so typing never changes Text on its own. Enter commits
 * the typed name, Escape restores the text saved when edit mode began, and losing focus just
 * leaves edit mode without committing. IsEditable gates all of this, and the name saved on entry
 * is the fallback for a blank entry.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace ZalriLio.SQLQueryKeeper.UI.Controls
{
    public partial class EditableTextBlock : UserControl
    {
        /// <summary>
        /// Saved each time edit mode is switched on; Enter falls back to it for blank input, and
        /// Escape restores it.
        /// </summary>
        private string oldText;

        public EditableTextBlock()
        {
            InitializeComponent();
            Focusable = true;
            FocusVisualStyle = null;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool IsEditable
        {
            get => (bool) GetValue(IsEditableProperty);
            set => SetValue(IsEditableProperty, value);
        }

        public bool IsInEditMode
        {
            // Reads false whenever IsEditable is false, whatever value is stored.
            get => IsEditable && (bool)GetValue(IsInEditModeProperty);
            set
            {
                // Bindings and SetValue bypass this setter, so the change callback repeats the
                // IsEditable check.
                if (IsEditable)
                    SetValue(IsInEditModeProperty, value);
            }
        }

        private static void IsInEditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is EditableTextBlock obj)) return;
            if (!obj.IsEditable) return;
            if ((bool)e.NewValue)
                obj.oldText = obj.Text;
        }

        public string TextFormat
        {
            get => (string)GetValue(TextFormatProperty);
            set
            {
                // An empty format is replaced by the identity format.
                if (value == "")
                    value = "{0}";
                SetValue(TextFormatProperty, value);
            }
        }

        public string FormattedText
        {
            get
            {
                // Inserts Text into TextFormat: format "Query: {0}" with text "a.sql" gives
                // "Query: a.sql". This property raises no change notification of its own.
                return string.Format(TextFormat, Text);
            }
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(EditableTextBlock), new PropertyMetadata(""));

        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(true));

        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(IsInEditModeChanged));

        public static readonly DependencyProperty TextFormatProperty =
            DependencyProperty.Register(nameof(TextFormat), typeof(string), typeof(EditableTextBlock), new PropertyMetadata("{0}"));

        /// <summary>
        /// Runs when the edit template appears; focus plus select-all lets the first keystroke
        /// replace the whole name.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox box = sender as TextBox;
            box.Focus();
            box.SelectAll();
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            IsInEditMode = false;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (sender is TextBox box)
                {
                    // Blank or whitespace input falls back to the saved text. In either case
                    // ".sql" is appended unless it is already present in any letter case, so
                    // "report" becomes "report.sql" and "A.SQL" stays as it is.
                    var newText = string.IsNullOrWhiteSpace(box.Text) ? oldText : box.Text;
                    if (!newText.EndsWith(".sql", StringComparison.InvariantCultureIgnoreCase)) newText += ".sql";
                    Text = newText;
                }
                IsInEditMode = false;
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Escape)
            {
                // Leaves edit mode first, then writes the saved text back into Text.
                IsInEditMode = false;
                Text = oldText;
                e.Handled = true;
            }
        }
    }
}
