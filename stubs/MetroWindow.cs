// Stand-in for MahApps.Metro's MetroWindow, which no registry here serves: a plain WPF Window
// under MahApps.Metro's XAML namespace, so that the program's windows build and open.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
