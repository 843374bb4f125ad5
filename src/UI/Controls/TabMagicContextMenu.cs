/*
 * Context menu that sets the static AnyOpen observable, shared by all instances, to true when one
 * menu opens and to false when one closes. The static constructor creates the observable before
 * any instance exists.
 */
using System.Windows;
using System.Windows.Controls;
using ZalriLio.SQLPrompt.CommonUI.Wpf;

namespace ZalriLio.SQLQueryKeeper.UI.Controls
{
    class TabMagicContextMenu : ContextMenu
    {
        protected override void OnOpened(RoutedEventArgs e)
        {
            AnyOpen.Value = true;
            base.OnOpened(e);
        }

        protected override void OnClosed(RoutedEventArgs e)
        {
            AnyOpen.Value = false;
            base.OnClosed(e);
        }

        public static Observable<bool> AnyOpen { get; private set; }

        static TabMagicContextMenu()
        {
            AnyOpen = new Observable<bool>(false);
        }
    }
}
