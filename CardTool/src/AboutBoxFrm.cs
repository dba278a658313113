/*
 * A fixed about dialog whose version label shows the executing assembly's version; OK closes it.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace CardTool
{
    public partial class AboutBoxFrm : Form
    {
        public AboutBoxFrm()
        {
            InitializeComponent();
            // Set after InitializeComponent, which would otherwise put the designer text back.
            labelVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
