/*
 * Measures wall-clock time: tic stores DateTime.Now in one shared static field, and toc shows the
 * time since then, e.g. 2 s 45 ms as "Zeit: 2.045s".
 */
using System;

namespace ObroTia_2._0._3__SERVER_
{
    public static class TicToc
    {
        static DateTime dtstart;

        public static void tic()
        {
            dtstart = DateTime.Now;
        }

        public static void toc()
        {
            TimeSpan RunTime = DateTime.Now - dtstart;
            System.Windows.Forms.MessageBox.Show("Zeit: " + (int)RunTime.TotalSeconds + "." + RunTime.Milliseconds.ToString().PadLeft(3, '0') + "s", "TicToc");
        }
    }
}
