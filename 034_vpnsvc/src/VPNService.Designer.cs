namespace vpnsvc
{
    partial class VPNService
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "VPNService";
        }
    }
}
