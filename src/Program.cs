/*
 * Starts the program with a single ucWykonawca filling a form whose client area matches the
 * control's size.
 */
using System;
using System.Windows.Forms;

namespace miniPortalSzyfrowanie
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var control = new ucWykonawca { Dock = DockStyle.Fill };
            var form = new Form { ClientSize = control.Size };
            form.Controls.Add(control);
            Application.Run(form);
        }
    }
}
