/*
 * Code-behind for the search box; it only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalriLio.SQLQueryKeeper.UI.Views;

public partial class SearchBox : UserControl
{
    public SearchBox()
    {
        InitializeComponent();
    }
}
