using System;
using System.Windows.Forms;

namespace PDF2SQL
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application: PDF2SQL.exe datasource username
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormIceBlue(args[0], args[1]));
        }
    }
}
