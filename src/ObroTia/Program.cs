using System;
using System.Windows.Forms;

namespace ObroTia
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new ServerFrame());
        }
    }
}
