/*
 * Runs the Windows Forms message loop around a new TMKGenerator instance, on a single-threaded
 * apartment thread.
 */
using System;
using System.Windows.Forms;

namespace TMKGenerator
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new TMKGenerator());
        }
    }
}
