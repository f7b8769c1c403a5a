/*
 * Checks Valor's conversion between register lists and text, its handling of data that cannot be
 * converted, and how RevisarTipo changes a type by name. Each round-trip case sets Registros,
 * compares ToString with the text, then feeds the text to Set and expects the same registers back.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;

namespace Supervisor.Tests
{
    public class ValorTests
    {
        /// <summary>
        /// Register layouts in these cases: -2.25 is IEEE 754 0xC0100000 with the high word first.
        /// Text packs two characters per register, low byte first, so '!' sits alone in the last
        /// register. The IP keeps 1 and 10 in register 0 and 192 and 168 in register 1. The date
        /// fields follow the year in reverse text order.
        /// </summary>
        [Theory]
        [InlineData(Valor.TTipo.TBYTE, 1, "7", new ushort[] { 7 })]
        [InlineData(Valor.TTipo.TUINT16, 1, "65535", new ushort[] { 65535 })]
        [InlineData(Valor.TTipo.TFLOAT, 2, "-2.25", new ushort[] { 0xC010, 0 })]
        [InlineData(Valor.TTipo.TTEXTO, 5, "Hola!", new ushort[] { 'H' + 'o' * 256, 'l' + 'a' * 256, '!' })]
        [InlineData(Valor.TTipo.TBOOL, 1, "True", new ushort[] { 1 })]
        [InlineData(Valor.TTipo.TDATETIME, 6, "5/6/2026 07:08:09", new ushort[] { 2026, 6, 5, 7, 8, 9 })]
        [InlineData(Valor.TTipo.TIP, 2, "192.168.1.10", new ushort[] { 1 + 10 * 256, 192 + 168 * 256 })]
        internal void RegistrosATextoYVuelta(Valor.TTipo tipo, ushort tamano, string texto, ushort[] registros)
        {
            // The invariant culture fixes the decimal point for -2.25, so the text matches on any
            // machine.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Valor valor = new Valor(0, true, tamano, tipo);

            valor.Registros = registros.ToList();
            Assert.Equal(texto, valor.ToString());

            valor.Set(texto);
            Assert.Equal(registros, valor.Registros);
        }

        [Fact]
        public void ValoresSinConversion()
        {
            Valor entero = new Valor(22, false, 2, Valor.TTipo.TINT32);
            entero.Registros = new List<ushort> { 0, 1500 };
            // Registers 0 and 1500 give no text for this INT32, and the registers are cleared.
            Assert.Equal("Dato invalido", entero.ToString());
            Assert.Empty(entero.Registros);

            // A single register where six are declared is also invalid.
            Valor corto = new Valor(16, true, 6, Valor.TTipo.TDATETIME);
            corto.Registros = new List<ushort> { 2026 };
            Assert.Equal("Dato invalido", corto.ToString());

            // The string constructor with an unknown type name gives a value whose text reports
            // the type as not valid.
            Assert.Equal("Tipo no valido", new Valor("0", "R", "1", "DESCONOCIDO").ToString());
        }

        [Theory]
        [InlineData(Valor.TTipo.TUINT32, "Red.TCP.IP", "IP")]
        [InlineData(Valor.TTipo.TUINT32, "Contador.Total", "UINT32")]
        [InlineData(Valor.TTipo.TUINT16, "Red.TCP.IP", "UINT16")]
        internal void RevisarTipoSoloCambiaDireccionesUINT32(Valor.TTipo tipo, string nombre, string esperado)
        {
            // In these three cases only a UINT32 named Red.TCP.IP becomes IP, while address, size
            // and W stay as built.
            Valor valor = new Valor(0, true, 2, tipo);

            valor.RevisarTipo(nombre);

            Assert.Equal(esperado + ",0,2,W", valor.Definicion);
        }
    }
}
