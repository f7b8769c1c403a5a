/*
 * Holds a 256 KiB firmware image in memory, loads it from Intel HEX text and writes it back as
 * Intel HEX lines. Load parses the records in order into one byte buffer. It uses FillTo to pad
 * gaps with 0xFF and checks each data record's checksum. Save regenerates the whole buffer as four
 * 64 KiB regions of 16-byte data records. Paquete and SetPaquete read and overwrite that same
 * buffer in 16-bit word units, so changes made through SetPaquete appear in the next Save.
 */
using System;
using System.Collections.Generic;

namespace Supervisor
{
internal class HexFile
{
    /// <summary>
    /// Packet size in 16-bit words, so one packet covers 128 bytes of the image.
    /// </summary>
    public const int TAMANO_PAQUETE = 64;

    private string texto;
    private byte[] contenido;
    /// <summary>
    /// Count of bytes filled from the start of contenido. FillTo pads from here, and each loaded
    /// data byte advances it by one.
    /// </summary>
    private int lcontenido;

    private int HexChar(char c)
    {
        if ((c>='0')&&(c<='9'))
        {
            return c - '0';
        }
        else if ((c >= 'a') && (c <= 'f'))
        {
            return ((c - 'a')+10);
        }
        else if ((c >= 'A') && (c <= 'F'))
        {
            return ((c - 'A') + 10);
        }
        else
        {
            throw new Exception("Valor Hex no reconocido: " + c.ToString());
        }
    }

    /// <summary>
    /// Reads two hex digits at offset as one byte, so "3F" gives 3*16+15 = 63. A non-hex character
    /// throws from HexChar.
    /// </summary>
    private int HexValue(string s,int offset)
    {
        return HexChar(s[offset]) * 16 + HexChar(s[offset + 1]);
    }

    /// <summary>
    /// Reads four hex digits as a big-endian 16-bit value, so "1000" gives 16*256 = 4096.
    /// </summary>
    private int HexRegister(string s,int offset)
    {
        return HexValue(s, offset) * 256 + HexValue(s, offset + 2);
    }

    private char HexChar(byte b)
    {
        if (b<10)
        {
            return (char)(b +'0');
        }
        else return (char)('A'+b-10);
    }
    private string HexString(byte b)
    {
        return HexChar((byte)(b / 16)).ToString()+HexChar((byte)(b % 16)).ToString();

    } 

    public HexFile()
    {
        contenido = new byte[256*1024];
    }
    /// <summary>
    /// The first type-1 record ends parsing, and any lines after it are ignored. Record types other
    /// than 0, 1, 2 and 4 are skipped without error.
    /// </summary>
    public void Load(string text)
    {
        texto=text;
        lcontenido = 0;
        string[] lineas = texto.Split('\n');

        int nlinea=0;
        int datoOffset=0;
        foreach (string lhex in lineas)
        {
            if (lhex[0]!=':')
            {
                throw new Exception("Linea " + nlinea.ToString() + "no comienza con :");
            }
            int nbytes = HexValue(lhex, 1);
            int registro = HexRegister(lhex, 3);
            int tipo = HexValue(lhex, 7);

            if (tipo==1)  // Fin de archivo.
            {
                break;
            }
            else if (tipo == 2)  // Cambio de dirrección de datos
            {
                // A type-2 value is a segment base, multiplied by 16. Data 1000 gives 4096*16 =
                // 65536, the start of region 1 in Save.
                datoOffset = HexRegister(lhex, 9) * 16;
            }
            else if (tipo == 4)  // Cambio de dirección lineal
            {
                datoOffset = HexRegister(lhex, 9) * 65536;
            }
            else if (tipo == 0)  // Datos. Las direcciones de inicio (3 y 5) no afectan a la imagen.
            {
                int crc = nbytes + tipo + HexValue(lhex, 3) + HexValue(lhex, 5);
                // Bytes between the last filled position and this record's start become 0xFF.
                FillTo(registro +datoOffset);

                for (int i=0;i<nbytes;i++)
                {
                    byte b = (byte) HexValue(lhex, 9 + i * 2);
                    contenido[registro + datoOffset + i] = b;
                    lcontenido++;
                    crc += b;
                    
                }
                crc = crc & 0x00ff;
                // The expected checksum is the two's complement of the low byte of the sum. A sum
                // ending in 0x10 gives (0x10^0xFF)+1 = 0xF0.
                int crccalculado = ((crc ^ 0x00ff) + 1) & 0x00ff;
                if (HexValue(lhex, 9 + nbytes * 2) != crccalculado)
                {
                    throw new Exception("Linea " + nlinea.ToString() + ". CRC incorrecto.");
                }
            }
            nlinea++;
        }
        FillTo(256*1024);
        for (int i=0;i<4;i++)
        {
            // These writes follow the final FillTo, so the padding cannot overwrite them.
            contenido[130044 + i] = 0;   // WDT Off
            contenido[261116 + i] = 0;   // WDT Off
        }


    }
    /// <summary>
    /// Emits all 262144 bytes, padding included, as 4096 records per region. Region 0 has no
    /// address record. Regions 1 to 3 are each preceded by a type-2 record with value 1000, 2000 or
    /// 3000 hex; times 16 these give 65536, 131072 and 196608, which Load maps back to the same
    /// offsets.
    /// </summary>
    public List<string> Save()
    {
        List<string> lineashex = new List<string>();
            
        for (int region=0;region<4;region++)
        {
            if (region==1)
            {
                lineashex.Add(":020000021000EC");
            }
            else if (region == 2)
            {
                lineashex.Add(":020000022000DC");
            }
            else if (region == 3)
            {
                lineashex.Add(":020000023000CC");
            }
            for (int pos = 0; pos < 65536; pos+=16)
            {
                // The checksum covers the byte count 16, both address bytes and the 16 data bytes;
                // the type byte adds 0.
                int crc = 16+ pos/256+ pos%256;
                string linea=":10"+HexString((byte)(pos/256))+HexString((byte)(pos%256))+"00";
                for (int i=0;i<16;i++)
                {
                    crc += contenido[region * 65536 + pos + i];
                    linea += HexString(contenido[region * 65536 + pos + i]);
                }
                crc = crc & 0x00ff;

                int crccalculado = ((crc ^ 0x00ff) + 1) & 0x00ff;
                linea += HexString((byte)crccalculado);
                lineashex.Add(linea);
            }
        }
        lineashex.Add(":00000001FF");
        return lineashex;
        
    }

    private void FillTo(int pos)
    {
        while (lcontenido<pos)
        {
            contenido[lcontenido] = 0xFF;
            lcontenido++;
        } 
    }

    /// <summary>
    /// direccion counts words, so word k comes from bytes (direccion+k)*2 and the next, the first
    /// as the low byte. For example, direccion 32 reads bytes 64 to 191.
    /// </summary>
    public List<UInt16> Paquete(int direccion)
    {
        List<UInt16> lpaq = new List<UInt16>();

        for (int i=0;i<TAMANO_PAQUETE;i++)
        {
            lpaq.Add((UInt16)(contenido[(direccion + i) * 2] + contenido[(direccion + i) * 2 + 1] * 256));
        }

        return lpaq;
    }

    /// <summary>
    /// Stores each word with its high byte at the even offset and its low byte at the odd one.
    /// Returns true if any byte changed. datos needs at least TAMANO_PAQUETE entries.
    /// </summary>
    public bool SetPaquete(int direccion,List<UInt16> datos)
    {
        bool diferente = false;
        for (int i = 0; i < TAMANO_PAQUETE; i++)
        {
            if (!(contenido[(direccion + i) * 2] == datos[i]/256))
            {
                contenido[(direccion + i) * 2] = (byte)(datos[i] / 256);
                diferente = true;
            }
            if (!(contenido[(direccion + i) * 2+1] == datos[i]%256))
            {
                contenido[(direccion + i) * 2+1] =(byte)( datos[i] % 256);
                diferente = true;
            }
        }
        return diferente;
    }

}

}
