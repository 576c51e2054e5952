/*
 * Code-behind for the footer control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace TeView.View.Framework
{
    public partial class FootView : UserControl
    {
        public FootView()
        {
            InitializeComponent();
        }
    }
}
