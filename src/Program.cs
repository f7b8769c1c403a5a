using System;
using System.Windows.Forms;

namespace Supervisor
{
internal static class Program
{
    /// <summary>
    /// El punto de entrada principal para la aplicación.
    /// </summary>
    [STAThread]
    static void Main()
    {
        // Both calls must run before the first form is created.
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new Principal());
    }
}
}
