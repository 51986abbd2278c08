namespace JaldaLin.OnionFruit.Windows.Views.Windows
{
    public partial class Splash
    {
        public Splash()
        {
            InitializeComponent();
        }
    }
}
