// Stand-in for Telerik's RadWindow: a plain WPF window.
namespace Telerik.Windows.Controls
{
    public class RadWindow : System.Windows.Window
    {
    }
}
