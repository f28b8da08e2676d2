/*
 * Starts the program: enables visual styles and runs MainWindow until it closes.
 */
using System;
using System.Windows.Forms;

namespace ZaldeVan
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainWindow());
        }
    }
}
