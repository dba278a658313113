using System;
using System.Windows.Forms;

namespace CardTool
{
    public partial class SplashFrm : Form
    {
        public SplashFrm()
        {
            InitializeComponent();
        }

        // The main window shows the splash and leaves it, so it closes itself.
        private void timerClose_Tick(object sender, EventArgs e)
        {
            timerClose.Enabled = false;
            Close();
            Dispose();
        }
    }
}
