/*
 * Code-behind for a dialog window whose constructor only loads its XAML; it adds no behavior of
 * its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Solrarel.Dialogs
{
    /// <summary>
    /// Interaction logic for TestingConfigurationDialog.xaml
    /// </summary>
    public partial class TestingConfigurationDialog : Window
    {
        public TestingConfigurationDialog()
        {
            InitializeComponent();
        }
    }
}
