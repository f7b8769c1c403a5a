/*
 * Password dialog: pressing Aceptar compares the typed text with a string built from today's local
 * date, stores the result in aceptado and closes the form, so the caller checks aceptado once the
 * dialog has closed.
 */
using System;
using System.Windows.Forms;

namespace Supervisor
{
    public partial class Contrasena : Form
    {
        /// <summary>
        /// Stays false when the form is closed any other way.
        /// </summary>
        public bool aceptado = false;

        // Constructor
        public Contrasena()
        {
            InitializeComponent();
            aceptado = false;
        }

        private void Aceptar_Click(object sender, EventArgs e)
        {
            aceptado = ContrasenaValida(password.Text);
            Close();
        }

        // Comprueba si la contraseña admitida es <(año % 100) + 2><dia><mes>
        private bool ContrasenaValida(string texto)
        {
            DateTime ahora = DateTime.Now;
            int anio = ahora.Year;
            int mes = ahora.Month;
            int dia = ahora.Day;
            int anio_mod_100 = (anio % 100) + 2;
            return (texto == (anio_mod_100.ToString() + dia.ToString() + mes.ToString()));
        }

    }
}
