/*
 * Checks HexFile against Intel HEX text built with PrincipalTests.Linea. It covers segment and
 * linear address records, a save and load round trip, and rejection of a line without its leading
 * colon. Paquete is indexed in 16-bit words, each built from two bytes with the low byte first,
 * and words never written read as 0xFFFF.
 */
using System;
using Xunit;

namespace Supervisor.Tests
{
    public class HexFileTests
    {
        private static HexFile ConSegmento()
        {
            HexFile hex = new HexFile();
            // Bytes 11 22 go at byte 0. The segment record 0x1000 then moves the base to byte
            // 0x10000, so 33 44 at offset 4 land at byte 0x10004, which is word 0x8002, and the
            // last record ends the file.
            hex.Load(string.Join("\n",
                PrincipalTests.Linea(0, 0, 0x11, 0x22),
                PrincipalTests.Linea(0, 2, 0x10, 0x00),
                PrincipalTests.Linea(4, 0, 0x33, 0x44),
                ":00000001FF"));
            return hex;
        }

        [Fact]
        public void SegmentoLlevaALaSegundaRegion()
        {
            HexFile hex = ConSegmento();

            Assert.Equal(0x2211, hex.Paquete(0)[0]);
            Assert.Equal(0xFFFF, hex.Paquete(0)[1]);
            Assert.Equal(0x4433, hex.Paquete(0x8000)[2]);
            Assert.Equal(0xFFFF, hex.Paquete(0x8000)[1]);
        }

        [Fact]
        public void DireccionLinealLlevaALaTerceraRegion()
        {
            HexFile hex = new HexFile();
            // The linear record sets the upper address bits to 0x0002, giving base byte 0x20000,
            // so the data becomes word 0x10002 and word 0 is never written.
            hex.Load(string.Join("\n", PrincipalTests.Linea(0, 4, 0x00, 0x02), PrincipalTests.Linea(4, 0, 0x33, 0x44), ":00000001FF"));

            Assert.Equal(0xFFFF, hex.Paquete(0)[0]);
            Assert.Equal(0x4433, hex.Paquete(0x10000)[2]);
        }

        [Fact]
        public void GuardarYCargarDaLaMismaImagen()
        {
            HexFile hex = ConSegmento();
            HexFile copia = new HexFile();

            copia.Load(string.Join("\n", hex.Save()));

            for (int direccion = 0; direccion < 0x20000; direccion += HexFile.TAMANO_PAQUETE)
                Assert.Equal(hex.Paquete(direccion), copia.Paquete(direccion));
        }

        [Fact]
        public void LineaSinDosPuntosSeRechaza()
        {
            // The checksum F2 of this record is correct, so only the missing colon can cause the
            // rejection.
            Exception error = Assert.Throws<Exception>(() => new HexFile().Load("0400000001020304F2\n:00000001FF"));
            Assert.Contains("no comienza con :", error.Message);
        }
    }
}
