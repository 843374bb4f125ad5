/*
 * Shows NameContent above PreviewContent for the item in its DataContext, and PlaceholderContent
 * in their place while there is no item.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ZalriLio.SQLQueryKeeper.UI.Controls
{
    /// <summary>
    /// Lays out the name and preview for the item in DataContext and swaps in the placeholder when
    /// DataContext is null.
    /// </summary>
    public class PreviewArea : UserControl
    {
        public static readonly DependencyProperty PreviewContentProperty =
            DependencyProperty.Register(nameof(PreviewContent), typeof(object), typeof(PreviewArea));

        public static readonly DependencyProperty PlaceholderContentProperty =
            DependencyProperty.Register(nameof(PlaceholderContent), typeof(object), typeof(PreviewArea));

        public static readonly DependencyProperty NameContentProperty =
            DependencyProperty.Register(nameof(NameContent), typeof(object), typeof(PreviewArea));

        public static readonly DependencyProperty StyleContextProperty =
            DependencyProperty.Register(nameof(StyleContext), typeof(string), typeof(PreviewArea));

        public PreviewArea()
        {
            var name = Presenter(NameContentProperty);
            // Docking the name to the top leaves the remaining space to the preview, the last
            // child of the DockPanel.
            DockPanel.SetDock(name, Dock.Top);
            // The item area starts collapsed so the placeholder shows until a non-null DataContext
            // arrives.
            var itemArea = new DockPanel { Children = { name, Presenter(PreviewContentProperty) }, Visibility = Visibility.Collapsed };
            var placeholder = Presenter(PlaceholderContentProperty);
            // Both parts share one Grid cell, so exactly one of them is visible at a time.
            Content = new Grid { Children = { placeholder, itemArea } };
            // Only changes of DataContext toggle the parts; the item's own property changes do
            // not.
            DataContextChanged += (s, e) =>
            {
                itemArea.Visibility = e.NewValue == null ? Visibility.Collapsed : Visibility.Visible;
                placeholder.Visibility = e.NewValue == null ? Visibility.Visible : Visibility.Collapsed;
            };
        }

        public object PreviewContent
        {
            get => GetValue(PreviewContentProperty);
            set => SetValue(PreviewContentProperty, value);
        }

        public object PlaceholderContent
        {
            get => GetValue(PlaceholderContentProperty);
            set => SetValue(PlaceholderContentProperty, value);
        }

        public object NameContent
        {
            get => GetValue(NameContentProperty);
            set => SetValue(NameContentProperty, value);
        }

        public string StyleContext
        {
            get => (string)GetValue(StyleContextProperty);
            set => SetValue(StyleContextProperty, value);
        }

        /// <summary>
        /// Binding by the property's name with this control as source keeps each presenter in step
        /// with later changes to that property.
        /// </summary>
        private ContentPresenter Presenter(DependencyProperty property)
        {
            var presenter = new ContentPresenter();
            presenter.SetBinding(ContentPresenter.ContentProperty, new Binding(property.Name) { Source = this });
            return presenter;
        }
    }
}
