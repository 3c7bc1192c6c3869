using System;
using System.Windows.Forms;

namespace Project
{
    static class Program
    {
        /// <summary>
        /// Точка входа: открывает окно выбора автомата.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ChoiceFSMForm());
        }
    }
}
