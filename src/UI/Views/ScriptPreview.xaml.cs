/*
 * Context-menu handlers for the script preview; each reads the file path from the clicked
 * MenuItem's CommandParameter.
 */
using ZalriLio.SqlPrompt.Metadata.Utils;
using System.Windows;
using System.Windows.Controls;

namespace ZalriLio.SQLQueryKeeper.UI.Views;

public partial class ScriptPreview
{
    public ScriptPreview()
    {
        InitializeComponent();
    }

    private void CopyFullPath(object sender, RoutedEventArgs e)
    {
        var path = (string)((MenuItem)sender).CommandParameter;
        ClipboardWrapper.SafeSetDataObject(path, true, 10, 100);
    }

    private void OpenContainingFolder(object sender, RoutedEventArgs e)
    {
        var path = (string)((MenuItem)sender).CommandParameter;
        // The /select switch opens the folder with the file highlighted, and quoting keeps paths
        // with spaces intact.
        System.Diagnostics.Process.Start("explorer.exe", $"/select, \"{path}\"");
    }
}
