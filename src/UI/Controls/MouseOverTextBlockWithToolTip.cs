/*
 * Text block that shows ToolTipText as its tool tip while the mouse is over it.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalriLio.SQLQueryKeeper.UI.Controls
{
    public class MouseOverTextBlockWithToolTip : TextBlock
    {
        public static readonly DependencyProperty ToolTipTextProperty =
            DependencyProperty.Register(nameof(ToolTipText), typeof(string), typeof(MouseOverTextBlockWithToolTip),
                new PropertyMetadata((d, e) => ((MouseOverTextBlockWithToolTip)d).ToolTip = e.NewValue));

        public string ToolTipText
        {
            get => (string)GetValue(ToolTipTextProperty);
            set => SetValue(ToolTipTextProperty, value);
        }
    }
}
