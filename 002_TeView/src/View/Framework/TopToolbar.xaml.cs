using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TeView.View.Framework
{
    public partial class TopToolbar : UserControl
    {
        public TopToolbar()
        {
            InitializeComponent();
        }

        // The main window has no title bar: it is moved by the toolbar.
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Window.GetWindow(this)?.DragMove();
        }
    }
}
