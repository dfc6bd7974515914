/*
 * Sets the application-wide defaults before the first form is made: visual styles on and the
 * default text rendering.
 */
using System.Windows.Forms;

namespace WeldeTo
{
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
