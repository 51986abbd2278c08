using JaldaLin.OnionFruit.Windows.Components.Interface;

namespace JaldaLin.OnionFruit.Windows.Views.Windows
{
    /// <summary>
    /// Asks the user to restart Windows after the connection state changed; its button closes it
    /// </summary>
    public partial class Main_Shutdown : OnionFruitWindow
    {
        public Main_Shutdown()
        {
            InitializeComponent();
        }
    }
}
