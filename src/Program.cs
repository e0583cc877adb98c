/*
 * Entry point: runs the menu as the main form on an STA thread, so closing the menu ends the
 * program.
 */
using System;
using System.Windows.Forms;

namespace KeyMemoryGame;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new MenuForm());
    }
}
