using System.Windows.Controls;

namespace TeView.View.Framework
{
    public partial class TopToolbar : UserControl
    {
        public TopToolbar()
        {
            InitializeComponent();
        }
    }
}
