/*
 * Drives a device through the one EsclavoObsadex held in esclavo, which Conectar swaps out on
 * connect and disconnect and which every other action uses. Semantics are read step by step from
 * the device or opened from a file, then listed in tablaValores, whose rows supply the names that
 * LeerValores reads and that cell edits write back. Firmware goes from an Intel HEX file to the
 * device packet by packet over the whole flash range, with a running CRC-16/MODBUS that the device
 * must confirm; reading flash walks the same range into a HEX file. Protected data is shown and
 * edited by reflecting over the fields of SDatosProtegidosPrisma and is written as one flash
 * packet with its own CRC.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Supervisor
{
    public partial class Principal : Form
    {
        /// <summary>
        /// Replaced by a new instance on each successful connect and on disconnect; after a
        /// disconnect it is a fresh instance built without an address.
        /// </summary>
        internal EsclavoObsadex esclavo = new EsclavoObsadex();
        /// <summary>
        /// Decides whether the connect button connects or disconnects; only Conectar changes it.
        /// </summary>
        private bool conectado = false;

        // Constructor
        public Principal()
        {
            InitializeComponent();
            // Prefills the address saved by the last successful connection.
            textoIP.Text = Properties.Settings.Default.IP;
        }

        //======= Conexion =========
        private void botonConectar_Click(object sender, EventArgs e)
        {
            Conectar(textoIP.Text);
        }

        // Pulsado estando conectado, desconecta
        internal bool Conectar(string ip)
        {
            // Acts as a toggle: when connected, any call disconnects, ignores ip and returns
            // false, so false means either disconnected or failed to connect.
            if (conectado)
            {
                esclavo.Desconectar();
                esclavo = new EsclavoObsadex();
                conectado = false;
                estado.Text = "Desconectado";
                return false;
            }

            // The new instance is tried before it replaces esclavo, so a failed attempt leaves the
            // previous instance and conectado untouched.
            EsclavoObsadex nuevo = new EsclavoObsadex(ip);
            if (!nuevo.Conectar())
            {
                estado.Text = "No se puede conectar con '" + ip + "'";
                return false;
            }
            esclavo = nuevo;
            conectado = true;
            // The address is saved only once the connection succeeds.
            Properties.Settings.Default.IP = ip;
            Properties.Settings.Default.Save();

            // Both values are read right after connecting and shown in the status line; the
            // protected table is filled from esclavo.protegido.
            ushort firma = esclavo.LeerFirma();
            uint serial = esclavo.LeerSerialFlash();
            MostrarProtegidos();
            estado.Text = "Conectado a " + ip + ". Firma: " + firma + ". Serie: " + serial;
            return true;
        }

        //======= Semantica =========
        private void botonLeerSemantica_Click(object sender, EventArgs e)
        {
            LeerSemantica();
        }

        internal bool LeerSemantica()
        {
            // The device gives the step count, steps are requested in order from 0, and the first
            // failing step aborts without rebuilding the table. With n equal to 0 no step runs and
            // the table is rebuilt from whatever semantica holds.
            int n = esclavo.IniciaCargaSemantica();
            barraProgreso.Maximum = n;
            for (ushort paso = 0; paso < n; paso++)
            {
                if (!esclavo.CargarSemanticaPaso(paso))
                {
                    estado.Text = "Error al leer la semántica en el paso " + paso;
                    return false;
                }
                // The bar maximum is n, so after step paso the bar shows paso + 1; with n = 40 the
                // last step, paso 39, sets it to 40.
                Progreso(paso + 1);
            }
            MostrarSemantica();
            estado.Text = "Semántica leída: " + n + " valores";
            return true;
        }

        private void botonGuardarSemantica_Click(object sender, EventArgs e)
        {
            // An empty filter lets the dialog show every file.
            string fichero = ElegirFichero(new SaveFileDialog(), "");
            if (fichero != null)
                GuardarSemantica(fichero);
        }

        internal bool GuardarSemantica(string fichero)
        {
            bool ok = esclavo.GuardarSemantica(fichero);
            estado.Text = ok ? "Semántica guardada en " + fichero : "No se puede guardar la semántica en " + fichero;
            return ok;
        }

        private void botonAbrirSemantica_Click(object sender, EventArgs e)
        {
            string fichero = ElegirFichero(new OpenFileDialog(), "");
            if (fichero != null)
                AbrirSemantica(fichero);
        }

        internal bool AbrirSemantica(string fichero)
        {
            // On failure esclavo.semantica goes back to the dictionary it referred to before the
            // call.
            Dictionary<string, Valor> anterior = esclavo.semantica;
            if (!esclavo.LoadSemantica(fichero))
            {
                esclavo.semantica = anterior;
                estado.Text = fichero + " no es una semántica";
                return false;
            }
            MostrarSemantica();
            estado.Text = "Semántica abierta de " + fichero;
            return true;
        }

        private void MostrarSemantica()
        {
            // Rebuilt from scratch, one row per entry in the dictionary's enumeration order, with
            // the value column blank until LeerValores. The value cell is read-only unless the
            // entry is writable, which limits which edits reach tablaValores_CellEndEdit.
            tablaValores.Rows.Clear();
            foreach (KeyValuePair<string, Valor> elemento in esclavo.semantica)
            {
                int fila = tablaValores.Rows.Add(elemento.Key, "", elemento.Value.escritura);
                tablaValores.Rows[fila].Cells[1].ReadOnly = !elemento.Value.escritura;
            }
        }

        private void botonLeerValores_Click(object sender, EventArgs e)
        {
            LeerValores();
        }

        internal void LeerValores()
        {
            // Each row is read by the name in column 0, so the table must first be filled by
            // MostrarSemantica; with no rows only the status changes.
            foreach (DataGridViewRow fila in tablaValores.Rows)
                fila.Cells[1].Value = esclavo.LeerValor((string)fila.Cells[0].Value);
            estado.Text = "Valores leídos";
        }

        private void tablaValores_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Only the value column is editable, because the name and write-flag columns are
            // read-only. The cell is overwritten with what EscribirValor returns, so rejected text
            // never stays in the table.
            DataGridViewRow fila = tablaValores.Rows[e.RowIndex];
            fila.Cells[1].Value = EscribirValor((string)fila.Cells[0].Value, Convert.ToString(fila.Cells[1].Value));
        }

        // Devuelve el texto que EsclavoObsadex.EscribirValor da tras escribir, o el leido del equipo si no se escribe
        internal string EscribirValor(string nombre, string texto)
        {
            // Any exception from the write is shown in estado and answered with a fresh read from
            // the device, which then replaces the edited cell.
            try
            {
                string valor = esclavo.EscribirValor(nombre, texto);
                estado.Text = nombre + " = " + valor;
                return valor;
            }
            catch (Exception ex)
            {
                estado.Text = "No se puede escribir '" + texto + "' en " + nombre + ": " + ex.Message;
                return esclavo.LeerValor(nombre);
            }
        }

        //======= Flash =========
        private void botonInstalarFirmware_Click(object sender, EventArgs e)
        {
            InstalarFirmwareDeFichero(false);
        }

        private void botonInstalacionCompleta_Click(object sender, EventArgs e)
        {
            // Full installation and protected writes ask for the password first; plain firmware
            // installation does not.
            if (PedirContrasena())
                InstalarFirmwareDeFichero(true);
        }

        private void InstalarFirmwareDeFichero(bool completa)
        {
            string fichero = ElegirFichero(new OpenFileDialog(), FILTRO_HEX);
            if (fichero != null)
                InstalarFirmware(fichero, completa);
        }

        internal bool InstalarFirmware(string fichero, bool completa)
        {
            HexFile hex = new HexFile();
            try
            {
                // Any failure to read or parse the file aborts before anything is sent to the
                // device.
                hex.Load(File.ReadAllText(fichero));
            }
            catch (Exception ex)
            {
                estado.Text = fichero + " no es válido: " + ex.Message;
                return false;
            }

            // Seeded once with 0xFFFF and carried through every packet in address order, so the
            // value confirmed covers the whole image as sent.
            ushort crc = 0xFFFF;
            barraProgreso.Maximum = TAMANO_FLASH;
            // Every packet of the range is written, whatever addresses the file covers. The first
            // failed write stops the loop and sends no confirmation.
            for (int direccion = 0; direccion < TAMANO_FLASH; direccion += HexFile.TAMANO_PAQUETE)
            {
                List<ushort> paquete = hex.Paquete(direccion);
                if (!esclavo.EscribirPaqueteFlash(direccion, paquete))
                {
                    estado.Text = "Error al escribir la flash en la dirección " + direccion.ToString("X5");
                    return false;
                }
                crc = CalcularCRC(crc, paquete);
                Progreso(direccion + HexFile.TAMANO_PAQUETE);
            }

            // The flag only picks which confirmation the device receives; the CRC is the same
            // either way.
            bool ok = completa ? esclavo.ConfirmarFlashCompleta(crc) : esclavo.ConfirmarFlashInicial(crc);
            estado.Text = ok ? "Firmware instalado y confirmado por el equipo" : "El equipo no acepta la confirmación del firmware";
            return ok;
        }

        private void botonLeerFlash_Click(object sender, EventArgs e)
        {
            string fichero = ElegirFichero(new SaveFileDialog(), FILTRO_HEX);
            if (fichero != null)
                LeerFlash(fichero);
        }

        internal bool LeerFlash(string fichero)
        {
            HexFile hex = new HexFile();
            barraProgreso.Maximum = TAMANO_FLASH;
            // Uses the same packet grid as installation; a reply of any length other than
            // TAMANO_PAQUETE counts as failure.
            for (int direccion = 0; direccion < TAMANO_FLASH; direccion += HexFile.TAMANO_PAQUETE)
            {
                List<ushort> paquete = esclavo.LeerPaqueteFlash(direccion);
                if (paquete.Count != HexFile.TAMANO_PAQUETE)
                {
                    estado.Text = "Error al leer la flash en la dirección " + direccion.ToString("X5");
                    return false;
                }
                hex.SetPaquete(direccion, paquete);
                Progreso(direccion + HexFile.TAMANO_PAQUETE);
            }
            // The file is written only after the whole range has been read, so a failed read
            // leaves any existing file as it was.
            File.WriteAllLines(fichero, hex.Save());
            estado.Text = "Flash leída en " + fichero;
            return true;
        }

        //======= Datos protegidos =========
        private void MostrarProtegidos()
        {
            // One row per public field, named by the field and showing its value in
            // esclavo.protegido; EscribirProtegidos relies on these names to find the fields
            // again.
            tablaProtegidos.Rows.Clear();
            foreach (FieldInfo campo in typeof(EsclavoObsadex.SDatosProtegidosPrisma).GetFields())
                tablaProtegidos.Rows.Add(campo.Name, Convert.ToString(campo.GetValue(esclavo.protegido)));
        }

        private void botonEscribirProtegidos_Click(object sender, EventArgs e)
        {
            if (PedirContrasena())
                EscribirProtegidos();
        }

        internal bool EscribirProtegidos()
        {
            List<ushort> paquete;
            try
            {
                // Held as object so that, if the type is a struct, each SetValue changes this one
                // boxed copy instead of a temporary copy that would be discarded.
                object datos = new EsclavoObsadex.SDatosProtegidosPrisma();
                foreach (DataGridViewRow fila in tablaProtegidos.Rows)
                {
                    // A name that matches no field gives null, and text that Convert.ChangeType
                    // cannot turn into the field's type throws; both end in the catch below,
                    // before anything is written.
                    FieldInfo campo = typeof(EsclavoObsadex.SDatosProtegidosPrisma).GetField((string)fila.Cells[0].Value);
                    campo.SetValue(datos, Convert.ChangeType(fila.Cells[1].Value, campo.FieldType));
                }
                paquete = esclavo.DatosEstructura((EsclavoObsadex.SDatosProtegidosPrisma)datos);
            }
            catch (Exception ex)
            {
                estado.Text = "Datos protegidos no válidos: " + ex.Message;
                return false;
            }

            // The && skips the confirmation when the packet write fails. This packet gets its own
            // CRC seeded with 0xFFFF, apart from any firmware CRC.
            bool ok = esclavo.EscribirPaqueteFlash(EsclavoObsadex.FlashData, paquete)
                && esclavo.ConfirmarFlashProtegida(CalcularCRC(0xFFFF, paquete));
            // The table is refilled from esclavo.protegido whether or not the write succeeded, so
            // unsaved edits are dropped.
            esclavo.LeerSerialFlash();
            MostrarProtegidos();
            estado.Text = ok ? "Datos protegidos escritos y confirmados por el equipo" : "El equipo no acepta los datos protegidos";
            return ok;
        }

        //======= Auxiliares =========
        // Palabras de las dos memorias flash
        private const int TAMANO_FLASH = 0x20000;
        private const string FILTRO_HEX = "Intel HEX (*.hex)|*.hex";

        // El fichero elegido, o null si se cancela
        private static string ElegirFichero(FileDialog dialogo, string filtro)
        {
            // The dialog is disposed when the choice returns; a cancelled dialog gives null, which
            // every caller checks.
            using (dialogo)
            {
                dialogo.Filter = filtro;
                return dialogo.ShowDialog() == DialogResult.OK ? dialogo.FileName : null;
            }
        }

        private bool PedirContrasena()
        {
            // Only the aceptado field decides, whatever result ShowDialog returns.
            using (Contrasena contrasena = new Contrasena())
            {
                contrasena.ShowDialog();
                if (!contrasena.aceptado)
                    estado.Text = "Contraseña incorrecta";
                return contrasena.aceptado;
            }
        }

        private void Progreso(int valor)
        {
            barraProgreso.Value = valor;
            // Repaints at once, since the loops that call this run on the UI thread without
            // yielding.
            barraProgreso.Update();
        }

        // CRC-16/MODBUS de los registros, cada uno con el byte bajo primero
        private static ushort CalcularCRC(ushort crc, List<ushort> paquete)
        {
            // Each register feeds its low byte, then its high byte, so 0x1234 feeds 0x34 then
            // 0x12. For each bit, a set low bit shifts right and XORs with 0xA001; otherwise the
            // value only shifts. Passing a previous result as crc continues the same checksum
            // across packets.
            foreach (ushort registro in paquete)
            {
                foreach (byte b in new byte[] { (byte)(registro % 256), (byte)(registro / 256) })
                {
                    crc ^= b;
                    for (int i = 0; i < 8; i++)
                        crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
                }
            }
            return crc;
        }
    }
}
