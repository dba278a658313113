/*
 * Runs the reader status window as the application's main form.
 */
using System;
using System.Windows.Forms;

namespace CardTool
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new ReaderStatusFrm());
        }
    }
}
