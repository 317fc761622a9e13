/*
 * Entry point that runs the Breakout window on an STA thread, as Windows Forms requires.
 */
using System;
using System.Windows.Forms;

namespace TestBreakeout
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FormBreakout());
        }
    }
}
