/*
 * Drives each job of the main window Principal against a Dispositivo from Simulador: connecting,
 * reading and writing values and their semantics, installing and reading back firmware, and
 * writing protected data. xUnit builds a new instance for each test, so each test gets its own
 * started device, its own temporary folder and a fresh window, and Dispose tears them down.
 * Results are checked both on the window (status text, grid cells) and directly in the device's
 * registers and flash arrays. Linea also builds the HEX lines used by HexFileTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Simulador;
using Xunit;

namespace Supervisor.Tests
{
    // Each job through the main window, against the stand-in device on 127.0.0.1:502.
    public class PrincipalTests : IDisposable
    {
        private readonly Dispositivo dispositivo = new Dispositivo();
        private readonly Principal principal = new Principal();
        /// <summary>
        /// A new GUID gives each test instance a folder of its own.
        /// </summary>
        private readonly string carpeta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public PrincipalTests()
        {
            dispositivo.Iniciar();
            Directory.CreateDirectory(carpeta);
        }

        public void Dispose()
        {
            // The window is disposed before the device stops, and the folder is deleted
            // recursively along with whatever the test wrote into it.
            principal.Dispose();
            dispositivo.Detener();
            Directory.Delete(carpeta, true);
        }

        private string Valor(string nombre)
        {
            // Single fails the test if the name is missing from column 0 or appears twice; column
            // 1 holds the shown text.
            return principal.tablaValores.Rows.Cast<DataGridViewRow>()
                .Single(f => (string)f.Cells[0].Value == nombre).Cells[1].Value.ToString();
        }

        private void Protegido(string campo, string valor)
        {
            // Sets the value cell of the named row as a user would, so that EscribirProtegidos
            // reads it from the grid.
            principal.tablaProtegidos.Rows.Cast<DataGridViewRow>()
                .Single(f => (string)f.Cells[0].Value == campo).Cells[1].Value = valor;
        }

        // Una linea Intel HEX con su checksum
        internal static string Linea(int direccion, int tipo, params byte[] datos)
        {
            // The header is byte count, address high byte, address low byte and record type;
            // addresses above 0xFFFF lose their upper bits in the casts.
            byte[] bytes = new byte[] { (byte)datos.Length, (byte)(direccion / 256), (byte)(direccion % 256), (byte)tipo }.Concat(datos).ToArray();
            // The checksum is the two's complement of the byte sum, keeping only the low byte. For
            // example, Linea(0, 2, 0x10, 0x00) sums 02+00+00+02+10+00 = 0x14, so its checksum is
            // 0xEC and the line is :020000021000EC.
            byte suma = (byte)(-bytes.Sum(b => b));
            return ":" + string.Concat(bytes.Concat(new[] { suma }).Select(b => b.ToString("X2")));
        }

        // Datos en 0x0000 de la primera region y en la tercera region (segmento 0x2000), es decir en Flash1
        private string EscribirHex()
        {
            string fichero = Path.Combine(carpeta, "firmware.hex");
            // Sixteen bytes go at byte 0, then segment 0x2000 sets base byte 0x20000, and four
            // bytes follow at offset 0x10; the install tests find them at flash[1][0x10].
            File.WriteAllLines(fichero, new[] {
                Linea(0, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16),
                Linea(0, 2, 0x20, 0x00),
                Linea(0x10, 0, 0xAA, 0xBB, 0xCC, 0xDD),
                ":00000001FF" });
            return fichero;
        }

        [Fact]
        public void ConectarMuestraFirmaYSerie()
        {
            // Puts the serial 12345678 into flash[0] at byte offset FlashData*2, as the four bytes
            // BitConverter gives in the machine's byte order.
            BitConverter.GetBytes(12345678u).CopyTo(dispositivo.flash[0], EsclavoObsadex.FlashData * 2);
            // With dispositivo.trocear set, the connection must still produce the full status
            // text.
            dispositivo.trocear = true;

            Assert.True(principal.Conectar("127.0.0.1"));

            // The signature shown is register 0 of the device, and the serial is the value just
            // placed in flash.
            Assert.Equal("Conectado a 127.0.0.1. Firma: " + dispositivo.registros[0] + ". Serie: 12345678", principal.estado.Text);
            // A successful connection also stores the address in the user settings.
            Assert.Equal("127.0.0.1", Properties.Settings.Default.IP);
        }

        [Fact]
        public void ConectarSinIPNoConecta()
        {
            Assert.False(principal.Conectar(""));

            // An empty address gives a message with the address quoted, and no protected rows
            // appear in the grid.
            Assert.Equal("No se puede conectar con ''", principal.estado.Text);
            Assert.Empty(principal.tablaProtegidos.Rows);
        }

        [Fact]
        public void LeerSemanticaDelDispositivo()
        {
            principal.Conectar("127.0.0.1");

            Assert.True(principal.LeerSemantica());

            Dictionary<string, Valor> semantica = principal.esclavo.semantica;
            // The grid gets one row for each entry of the device map, and each Definicion reads
            // type, address, size, then R or W.
            Assert.Equal(dispositivo.mapa.Count, principal.tablaValores.Rows.Count);
            Assert.Equal("FLOAT,10,2,W", semantica["Medida.Temperatura.ºC"].Definicion);
            Assert.Equal("IP,13,2,W", semantica["Red.TCP.IP"].Definicion);
            Assert.Equal("INT32,22,2,R", semantica["Contador.Energia"].Definicion);
            // The value cell of row 0 is read-only and that of row 1 is editable.
            Assert.True(principal.tablaValores.Rows[0].Cells[1].ReadOnly);
            Assert.False(principal.tablaValores.Rows[1].Cells[1].ReadOnly);

            // El equipo anuncia un valor mas de los que tiene
            dispositivo.registros[12]++;
            Assert.False(principal.LeerSemantica());
            // The failure reports a step number equal to mapa.Count.
            Assert.Equal("Error al leer la semántica en el paso " + dispositivo.mapa.Count, principal.estado.Text);
        }

        [Fact]
        public void GuardarYAbrirSemantica()
        {
            principal.Conectar("127.0.0.1");
            principal.LeerSemantica();
            string fichero = Path.Combine(carpeta, "semantica.txt");
            Assert.True(principal.GuardarSemantica(fichero));
            List<string> leida = principal.esclavo.semantica.Select(v => v.Key + " " + v.Value.Definicion).ToList();

            // A second window that never connects loads the file. Assert.Equal on the sequences
            // also checks that entry order survives the round trip.
            Principal otra = new Principal();
            Assert.True(otra.AbrirSemantica(fichero));
            Assert.Equal(leida, otra.esclavo.semantica.Select(v => v.Key + " " + v.Value.Definicion));
            Assert.Equal(leida.Count, otra.tablaValores.Rows.Count);

            string texto = Path.Combine(carpeta, "texto.txt");
            File.WriteAllText(texto, "esto no es una semantica\n");
            // The rejected text leaves the semantics and rows loaded before unchanged.
            Assert.False(otra.AbrirSemantica(texto));
            Assert.Equal(texto + " no es una semántica", otra.estado.Text);
            Assert.Equal(leida.Count, otra.esclavo.semantica.Count);
            Assert.Equal(leida.Count, otra.tablaValores.Rows.Count);
        }

        [Fact]
        public void LeerValoresDelDispositivo()
        {
            principal.Conectar("127.0.0.1");
            principal.LeerSemantica();

            principal.LeerValores();

            Assert.Equal("Celda A1", Valor("Equipo.Nombre"));
            // The expected text is formatted with the current culture, so the decimal separator
            // follows the machine running the test.
            Assert.Equal(21.5f.ToString("0.00"), Valor("Medida.Temperatura.ºC"));
            Assert.Equal("192.168.1.10", Valor("Red.TCP.IP"));
        }

        [Fact]
        public void EscribirValorLlegaAlDispositivo()
        {
            principal.Conectar("127.0.0.1");
            principal.LeerSemantica();
            principal.LeerValores();

            // After the year, the date fields land in reverse text order: 1/2/2027 10:11:12 fills
            // registers 16 to 21 with 2027, 2, 1, 10, 11, 12.
            Assert.Equal("1/2/2027 10:11:12", principal.EscribirValor("Reloj.FechaHora", "1/2/2027 10:11:12"));
            Assert.Equal(new ushort[] { 2027, 2, 1, 10, 11, 12 }, dispositivo.registros.Skip(16).Take(6));
            principal.LeerValores();
            Assert.Equal("1/2/2027 10:11:12", Valor("Reloj.FechaHora"));

            // A rejected write returns the text shown before, here 750 from the last read, and
            // reports the failure in the status bar.
            Assert.Equal("750", principal.EscribirValor("Consigna.Potencia", "abc"));
            Assert.StartsWith("No se puede escribir 'abc' en Consigna.Potencia", principal.estado.Text);
            // A date without a time is rejected as well, and neither failed write touches the
            // device registers.
            Assert.Equal("1/2/2027 10:11:12", principal.EscribirValor("Reloj.FechaHora", "3/4/2028"));
            Assert.Equal(750, dispositivo.registros[24]);
            Assert.Equal(new ushort[] { 2027, 2, 1, 10, 11, 12 }, dispositivo.registros.Skip(16).Take(6));

            // Sin enlace con el equipo la escritura no se da por hecha
            dispositivo.Detener();
            principal.esclavo.Desconectar();
            principal.EscribirValor("Consigna.Potencia", "800");
            Assert.StartsWith("No se puede escribir '800' en Consigna.Potencia", principal.estado.Text);
        }

        [Fact]
        public void InstalarFirmware()
        {
            principal.Conectar("127.0.0.1");

            Assert.True(principal.InstalarFirmware(EscribirHex(), false));

            Assert.Equal("Firmware instalado y confirmado por el equipo", principal.estado.Text);
            // Byte 16 stays 0xFF, so only the sixteen written bytes changed; in flash[1] the four
            // bytes sit at 0x10 with 0xFF on both sides.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 0xFF }, dispositivo.flash[0].Take(17));
            Assert.Equal(new byte[] { 0xFF, 0xAA, 0xBB, 0xCC, 0xDD, 0xFF }, dispositivo.flash[1].Skip(0x0F).Take(6));
        }

        [Fact]
        public void InstalacionCompletaSeConfirmaComoCompleta()
        {
            principal.Conectar("127.0.0.1");
            // Console output is captured because with true the install is expected to print its
            // confirmation. Restoring Console.Out in finally keeps later output on the real
            // console even if the install throws.
            TextWriter consola = Console.Out;
            StringWriter salida = new StringWriter();
            Console.SetOut(salida);
            try
            {
                Assert.True(principal.InstalarFirmware(EscribirHex(), true));
            }
            finally
            {
                Console.SetOut(consola);
            }

            // The printed line carries 65532 and a CRC, and it must report the confirmation as
            // accepted.
            Assert.StartsWith("Confirmacion 65532 con CRC", salida.ToString());
            Assert.Contains("aceptada", salida.ToString());
            Assert.Equal(0xAA, dispositivo.flash[1][0x10]);
        }

        [Fact]
        public void LeerFlashDevuelveLoInstalado()
        {
            principal.Conectar("127.0.0.1");
            string instalado = EscribirHex();
            principal.InstalarFirmware(instalado, false);
            string leido = Path.Combine(carpeta, "leido.hex");

            // The read-back file is compared packet by packet with the installed one at every
            // packet address below 0x20000, so areas never written must also read back as 0xFFFF.
            Assert.True(principal.LeerFlash(leido));

            HexFile original = new HexFile();
            original.Load(File.ReadAllText(instalado));
            HexFile copia = new HexFile();
            copia.Load(File.ReadAllText(leido));
            for (int direccion = 0; direccion < 0x20000; direccion += HexFile.TAMANO_PAQUETE)
                Assert.Equal(original.Paquete(direccion), copia.Paquete(direccion));
        }

        [Fact]
        public void HexConChecksumMaloNoSeInstala()
        {
            principal.Conectar("127.0.0.1");
            string fichero = Path.Combine(carpeta, "malo.hex");
            // The first record's bytes 04 00 00 00 01 02 03 04 sum to 0x0E, so a matching checksum
            // would be 0xF2, and F0 does not match.
            File.WriteAllLines(fichero, new[] { ":0400000001020304F0", ":00000001FF" });

            Assert.False(principal.InstalarFirmware(fichero, false));

            // Lines are counted from 0 in the message, and every byte of both flash arrays stays
            // 0xFF, so nothing was written.
            Assert.Equal(fichero + " no es válido: Linea 0. CRC incorrecto.", principal.estado.Text);
            Assert.All(dispositivo.flash[0].Concat(dispositivo.flash[1]), b => Assert.Equal(0xFF, b));
        }

        [Fact]
        public void EscribirProtegidosYLeerlosDeNuevo()
        {
            principal.Conectar("127.0.0.1");
            // Floats are turned into text with the current culture, which matches how the grid
            // cells are compared later.
            Dictionary<string, string> datos = new Dictionary<string, string>
            {
                { "serial", "12345678" }, { "fechaLinealizacion", "14/12/2026" },
                { "voltajeReferencia1", 230.5f.ToString() }, { "anguloReferencia6", (-1.25f).ToString() },
            };
            for (int pin = 0; pin < 16; pin++)
                datos["pin" + pin] = (pin + 1).ToString();
            foreach (KeyValuePair<string, string> dato in datos)
                Protegido(dato.Key, dato.Value);

            Assert.True(principal.EscribirProtegidos());

            Assert.Equal("Datos protegidos escritos y confirmados por el equipo", principal.estado.Text);
            Assert.Equal(12345678u, principal.esclavo.protegido.serial);
            // After the write, each row named in datos still shows exactly the text entered.
            foreach (DataGridViewRow fila in principal.tablaProtegidos.Rows)
                if (datos.ContainsKey((string)fila.Cells[0].Value))
                    Assert.Equal(datos[(string)fila.Cells[0].Value], fila.Cells[1].Value);

            // Clone copies the bytes, so the snapshot keeps the flash as it was after the good
            // write.
            byte[] antes = (byte[])dispositivo.flash[0].Clone();
            // Two bad inputs follow in turn, a non-numeric pin and then an ISO-style date. Each
            // makes EscribirProtegidos return false, and the flash must still match the snapshot.
            Protegido("pin3", "x1");
            Assert.False(principal.EscribirProtegidos());
            Assert.StartsWith("Datos protegidos no válidos", principal.estado.Text);
            Protegido("pin3", "4");
            Protegido("fechaLinealizacion", "2026-12-14");
            Assert.False(principal.EscribirProtegidos());
            Assert.Equal(antes, dispositivo.flash[0]);
        }

        [Fact]
        public void ContrasenaIncorrectaNoSeAcepta()
        {
            // The using block disposes the form even if an assertion fails. The click with a wrong
            // password is expected to close and dispose the form itself, leaving aceptado false.
            using (Contrasena contrasena = new Contrasena())
            {
                contrasena.Show();
                contrasena.Controls["password"].Text = "incorrecta";
                ((Button)contrasena.Controls["Aceptar"]).PerformClick();

                Assert.True(contrasena.IsDisposed);
                Assert.False(contrasena.aceptado);
            }
        }
    }
}
