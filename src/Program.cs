/*
 * Sets the application defaults, then runs Form1 as the main window.
 */
using System;
using System.Windows.Forms;

namespace WeldeTo
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            ApplicationConfiguration.Initialize();
            Application.Run(new Form1());
        }
    }
}
