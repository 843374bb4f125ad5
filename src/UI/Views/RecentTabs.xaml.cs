/*
 * Code-behind for the recent tabs window, which restores and saves its size and splitter width
 * through RecentTabsViewModel and closes itself when it loses activation. While loaded, the window
 * holds keyboard focus through the focus controller and releases it on close. Key handling opens
 * or renames the current script, moves the current item in the view model's collection view and
 * steps the date filter with Ctrl+Left and Ctrl+Right. Mouse-wheel input is forwarded to whichever
 * ScrollViewer lies under the pointer.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using ZalriLio.SQLQueryKeeper.UI.Controls;
using ZalriLio.SQLQueryKeeper.UI.ViewModels;
using ZalriLio.SQLPrompt.CommonUI.Utils;
using ZalriLio.SQLPrompt.CommonUI.Wpf;
using ZalriLio.SqlPrompt.Metadata.Options;

namespace ZalriLio.SQLQueryKeeper.UI.Views;

public partial class RecentTabs
{
    /// <summary>
    /// DataContext is cast on every access, so it must hold a RecentTabsViewModel before any
    /// handler below runs.
    /// </summary>
    private RecentTabsViewModel ViewModel => (RecentTabsViewModel)DataContext;
    private readonly IWpfKeyboardFocusController _keyboardFocus;

    public RecentTabs(IWpfKeyboardFocusController keyboardFocus)
    {
        _keyboardFocus = keyboardFocus;
        InitializeComponent();

        DataContextChanged += (o, e) =>
        {
            Width = ViewModel.Width;
            Height = ViewModel.Height;
            // The left column is clamped to the window width: with a width of 400 and a saved
            // splitter width of 500 it becomes 400.
            LeftColumn.Width = ViewModel.GridSplitterWidthLeft > ViewModel.Width ? new GridLength(ViewModel.Width) : new GridLength(ViewModel.GridSplitterWidthLeft);
        };
        // Moving focus to the next element on load puts keyboard focus on the first focusable
        // control inside the window.
        Loaded += (sender, e) => MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
    }

    private void Container_OnLoaded(object sender, RoutedEventArgs e)
    {
        var interopHelper = new WindowInteropHelper(this);
        // The handle is read once the window has loaded and has a native handle; the focus taken
        // here is released in Container_OnClosed.
        _keyboardFocus.TakeFocus(interopHelper.Handle);
    }

    private void Container_OnClosed(object sender, EventArgs e)
    {
        _keyboardFocus.ReleaseFocus();
    }

    private void Container_OnDeactivated(object sender, EventArgs e)
    {
        // While a context menu is open, deactivation does not close the window; it is re-activated
        // through the dispatcher after the current event finishes.
        if (!TabMagicContextMenu.AnyOpen.Value)
        {
            // Size and splitter width are saved to the view model before closing so
            // DataContextChanged can restore them.
            ViewModel.Width = ActualWidth;
            ViewModel.Height = ActualHeight;
            ViewModel.GridSplitterWidthLeft = LeftColumn.ActualWidth;
            try
            {
                // Close throws InvalidOperationException if the window is already closing; that
                // exception is ignored here.
                Close();
            }
            catch (InvalidOperationException) { }
        } else {
            Dispatcher.BeginInvoke(new Action(() => { Activate(); }));
        }
    }

    private void RecentTabs_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        var currentPointInScrollViewer = e.GetPosition(this);
        // The hit test visits visuals under the pointer from the top down and hands the wheel
        // event to the first ScrollViewer it meets.
        VisualTreeHelper.HitTest(this,
                                 null,
                                 x => GiveMouseWheelToScrollViewer(x, e),
                                 new PointHitTestParameters(currentPointInScrollViewer));
        // The event is always marked handled, so the default wheel routing never scrolls as well.
        e.Handled = true;
    }

    private void RecentTabs_OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            // Escape reuses the deactivation path, so size is saved and the window closes unless a
            // context menu is open.
            Container_OnDeactivated(sender, e);
        }
    }

    private void RecentTabs_OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        var currentScript = ViewModel.DocumentCollectionView.CurrentItem as ScriptViewModel;

        // Return and F2 are ignored while the script's file name is in edit mode.
        if (e.Key == Key.Return && currentScript != null && !currentScript.FileNameIsInEditMode)
        {
            currentScript.OpenScriptCommand.Execute(currentScript);
        }
        if (e.Key == Key.F2 && currentScript != null && !currentScript.FileNameIsInEditMode)
        {
            currentScript.RenameCommand.Execute(null);
        }
        // Up and Down stop at the ends of the collection view instead of wrapping, and they are
        // not marked handled.
        if (e.Key == Key.Down && ViewModel.DocumentCollectionView.CurrentPosition < ViewModel.DocumentCollectionView.Count - 1)
        {
            ViewModel.DocumentCollectionView.MoveCurrentToNext();
        }
        if (e.Key == Key.Up && ViewModel.DocumentCollectionView.CurrentPosition > 0)
        {
            ViewModel.DocumentCollectionView.MoveCurrentToPrevious();
        }
        if (e.Key == Key.Left && IsControlPressed)
        {
            // Ctrl+Left steps the filter from Older to Last2Weeks to LastWeek to Today; Today and
            // any other value end at Today. Only the Ctrl+arrow branches mark the key handled.
            if ( ViewModel.SelectedFilterType == TabHistoryFilterType.LastWeek)
                ViewModel.SelectedFilterType = TabHistoryFilterType.Today;
            else if (ViewModel.SelectedFilterType == TabHistoryFilterType.Last2Weeks)
                ViewModel.SelectedFilterType = TabHistoryFilterType.LastWeek;
            else if (ViewModel.SelectedFilterType == TabHistoryFilterType.Older)
                ViewModel.SelectedFilterType = TabHistoryFilterType.Last2Weeks;
            else
                ViewModel.SelectedFilterType = TabHistoryFilterType.Today;
            e.Handled = true;
        }
        if (e.Key == Key.Right && IsControlPressed)
        {
            // Ctrl+Right steps the other way and stops at Older, for example Today becomes
            // LastWeek.
            if (ViewModel.SelectedFilterType == TabHistoryFilterType.Today)
                ViewModel.SelectedFilterType = TabHistoryFilterType.LastWeek;
            else if (ViewModel.SelectedFilterType == TabHistoryFilterType.LastWeek)
                ViewModel.SelectedFilterType = TabHistoryFilterType.Last2Weeks;
            else if (ViewModel.SelectedFilterType == TabHistoryFilterType.Last2Weeks)
                ViewModel.SelectedFilterType = TabHistoryFilterType.Older;
            else
                ViewModel.SelectedFilterType = TabHistoryFilterType.Older;
            e.Handled = true;
        }
    }

    private static bool IsControlPressed
    {
        get { return (Keyboard.Modifiers & ModifierKeys.Control) != 0; }
    }

    private HitTestResultBehavior GiveMouseWheelToScrollViewer(HitTestResult result, MouseWheelEventArgs mouseWheelEventArgs)
    {
        var hit = result.VisualHit as System.Windows.Controls.ScrollViewer;
        if (hit != null)
        {
            // OnMouseWheel is protected on ScrollViewer, so it is invoked through ReflectionUtils
            // with the original event args.
            ReflectionUtils.CallMethod(hit, "OnMouseWheel", mouseWheelEventArgs);
            // Stop ends the hit test, so only the topmost ScrollViewer under the pointer scrolls.
            return HitTestResultBehavior.Stop;
        }

        return HitTestResultBehavior.Continue;
    }
}
