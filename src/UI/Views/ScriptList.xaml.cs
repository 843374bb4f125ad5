/*
 * Code-behind for the script list, where hovering over an item selects it. After each hover
 * selection a triangle is formed from just left of the pointer to the list's top-right and
 * bottom-right corners; while the pointer stays inside it, hovering other items leaves the
 * selection unchanged, so the pointer can travel toward the right edge across neighbouring items.
 * Mouse selections skip ScrollIntoView while other selection changes scroll the item into view,
 * and any scroll clears the triangle.
 */
using System.Windows;
using System.Windows.Input;

namespace ZalriLio.SQLQueryKeeper.UI.Views;

public partial class ScriptList
{
    private bool _mouseSelection;
    private readonly Triangle _noSelectionTriangle = new Triangle();

    public ScriptList()
    {
        InitializeComponent();
    }

    private void OnMouseOver(object sender, System.Windows.Input.MouseEventArgs e)
    {
        var item = (System.Windows.Controls.ListViewItem)sender;
        var mousePosition = e.GetPosition(this);

        if (_noSelectionTriangle.IsPointInside(mousePosition))
        {
            // Hovering the already selected item re-anchors the triangle at the new pointer
            // position.
            if (item.IsSelected)
                UpdateNoSelectionTriangle(mousePosition);
            return;
        }

        SelectItemWithMouse(item);
        UpdateNoSelectionTriangle(mousePosition);
    }
           
    private void ItemPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        SelectItemWithMouse((System.Windows.Controls.ListViewItem)sender);
    }

    private void SelectItemWithMouse(System.Windows.Controls.ListViewItem item)
    {
        try
        {
            // Selector_OnSelectionChanged reads this flag while IsSelected is being set, and
            // finally resets it even if a handler throws.
            _mouseSelection = true;
            item.IsSelected = true;
        }
        finally
        {
            _mouseSelection = false;
        }
    }

    private void UpdateNoSelectionTriangle(Point mousePosition)
    {
        // Placing the apex 5 units left of the pointer puts the pointer itself inside the triangle
        // rather than on a corner.
        _noSelectionTriangle.Point1 = mousePosition - new Vector(5, 0);
        _noSelectionTriangle.Point2 = new Point(ActualWidth, 0);
        _noSelectionTriangle.Point3 = new Point(ActualWidth, ActualHeight);
    }

    private void Selector_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        var list = (System.Windows.Controls.ListView)sender;
        if (list.SelectedItem != null && !_mouseSelection)
        {
            list.ScrollIntoView(list.SelectedItem);
        }
    }

    private void ScrollViewer_OnScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
    {
        // Clearing moves all three corners to the origin, so the triangle no longer spans the
        // items after the content scrolls.
        _noSelectionTriangle.Clear();
    }

    private class Triangle
    {
        /// <summary>
        /// The corners can only be set from outside; IsPointInside is the only reader.
        /// </summary>
        public Point Point1 { private get; set; }
        public Point Point2 { private get; set; }
        public Point Point3 { private get; set; }

        public void Clear()
        {
            Point1 = new Point();
            Point2 = new Point();
            Point3 = new Point();
        }

        public bool IsPointInside(Point point)
        {
            using (var path = new System.Drawing.Drawing2D.GraphicsPath())
            {
                path.AddPolygon(new[] { new System.Drawing.PointF((float)Point1.X, (float)Point1.Y), new System.Drawing.PointF((float)Point2.X, (float)Point2.Y), new System.Drawing.PointF((float)Point3.X, (float)Point3.Y) });
                // Coordinates are converted to float for the System.Drawing GraphicsPath hit test.
                return path.IsVisible((float)point.X, (float)point.Y);
            }
        }
    }
}
