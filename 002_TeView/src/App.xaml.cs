using System.Windows;

namespace TeView
{
    public partial class App : Application
    {
    }
}
