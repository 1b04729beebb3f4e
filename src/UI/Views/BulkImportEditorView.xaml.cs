/*
 * Code-behind of the editor window; it only loads its XAML.
 */
using System.Windows;

namespace PriraTor.Connectors.Odbc.UI.Views
{
    public partial class BulkImportEditorView : Window
    {
        public BulkImportEditorView()
        {
            InitializeComponent();
        }
    }
}
