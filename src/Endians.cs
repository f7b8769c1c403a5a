/*
 * Static helpers that convert between 16-bit register values, bytes and wider numbers. The
 * invertir flag swaps the bytes inside each register, and for floats invertirRegistros also swaps
 * the order of the two registers. U32_ToReg and Float_ToReg undo U32 and Float when called with
 * the same flags.
 */
using System.Collections.Generic;
using System.Linq;
using System;



namespace Supervisor
{
    class Endians
    {

        /// <summary>
        /// Splits big-endian, so 0x1234 gives [0x12, 0x34]; ArrayRegistro joins them back.
        /// </summary>
        public static List<byte> Uint16ToArray(ushort v)
        {
            List<byte> lista = new List<byte>();
            lista.Add((byte)(v / 256));
            lista.Add((byte)(v % 256));
            return lista;
        }

        /// <summary>
        /// data[offset] is the high byte and data[offset + 1] the low byte, so offset + 1 must lie
        /// inside the array.
        /// </summary>
        public static ushort ArrayRegistro(byte[] data, int offset, bool invertir = true)
        {
            return (ushort)(data[offset] * 256 + data[offset + 1]);
        }


        /// <summary>
        /// Swaps the two bytes of a register: 0x1234 becomes 0x3412.
        /// </summary>
        public static ushort Invertir(ushort v)
        {
            return (ushort)((v % 256) * 256 + (v / 256));
        }


        /// <summary>
        /// Swaps the bytes and reads the bits as signed, so 0x00FF becomes 0xFF00, which is -256;
        /// the swap acts on BitConverter's own array, so the result does not depend on host byte
        /// order.
        /// </summary>
        public static short InvertirS(ushort v)
        {
            byte[] b = BitConverter.GetBytes(v);
            byte tmp = b[0];
            b[0] = b[1];
            b[1] = tmp;
            return BitConverter.ToInt16(b, 0);
        }

        /// <summary>
        /// Gives the char whose code equals v, for example 65 gives 'A'.
        /// </summary>
        public static char Int8(byte v)
        {
            byte[] b = BitConverter.GetBytes(v);
            return BitConverter.ToChar(b, 0);
        }

        /// <summary>
        /// The register at offset is the low word and offset + 1 the high word; with invertir each
        /// is byte-swapped first, so [0x0100, 0x0000] gives 1.
        /// </summary>
        public static uint U32(List<ushort> registros, int offset, bool invertir = true)
        {
            if (invertir){
                return (uint)(Invertir(registros[offset]) + 65536 * Invertir(registros[offset + 1]));
            }else{
                return (uint)(registros[offset] + 65536 * registros[offset + 1]);
            }
        }
        
        /// <summary>
        /// Low word first, then high word: 0x00012345 without invertir gives [0x2345, 0x0001].
        /// </summary>
        public static List<ushort> U32_ToReg(uint v, bool invertir = true)
        {
            List<ushort> lista = new List<ushort>();
            if (invertir){
                lista.Add(Invertir((ushort) (v%65536)));
                lista.Add(Invertir((ushort) (v/65536)));
            }else{
                lista.Add((ushort) (v%65536));
                lista.Add((ushort) (v/65536));
            }
            return lista;
        }
        
        /// <summary>
        /// Keeps the bit pattern of v, so -1 becomes 0xFFFF and 1 becomes 0x0001, or 0x0100 with
        /// invertir.
        /// </summary>
        public static ushort I16_ToReg(short v, bool invertir = true)
        {
            byte[] b = BitConverter.GetBytes(v);
            if (invertir)
                return Invertir(BitConverter.ToUInt16(b, 0));
            else
                return BitConverter.ToUInt16(b, 0);
        }



        /// <summary>
        /// Lays out the four float bytes in host order, low-word bytes first; on a little-endian
        /// host the register at offset is the low half unless invertirRegistros makes it the high
        /// half.
        /// </summary>
        public static float Float(List<ushort> registros, int offset, bool invertir = true, bool invertirRegistros = false)
        {

            byte[] high, low;

            if (!invertirRegistros)
            {
                if (invertir)
                {
                    low = BitConverter.GetBytes(Invertir(registros[offset]));
                    high = BitConverter.GetBytes(Invertir(registros[offset + 1]));
                }
                else
                {
                    low = BitConverter.GetBytes(registros[offset]);
                    high = BitConverter.GetBytes(registros[offset + 1]);
                }
            }
            else
            {
                if (invertir)
                {
                    high = BitConverter.GetBytes(Invertir(registros[offset]));
                    low = BitConverter.GetBytes(Invertir(registros[offset + 1]));
                }
                else
                {
                    high = BitConverter.GetBytes(registros[offset]);
                    low = BitConverter.GetBytes(registros[offset + 1]);
                }
            }
            List<byte> buffer = low.ToList();
            buffer.AddRange(high.ToList());

            return BitConverter.ToSingle(buffer.ToArray(), 0);
        }


        /// <summary>
        /// With both flags false, 1.0f (0x3F800000) gives [0x0000, 0x3F80] on a little-endian host;
        /// invertir swaps the bytes inside each register and invertirRegistros puts the high half
        /// first.
        /// </summary>
        public static List<ushort> Float_ToReg(float v, bool invertir = true, bool invertirRegistros = false)
        {
            List<ushort> registros = new List<ushort>();
            
            byte[] buffer = BitConverter.GetBytes(v);
            
            if (!invertirRegistros)
            {
                if (invertir)
                {
                    registros.Add((ushort)(buffer[0] * 256 + buffer[1]));
                    registros.Add((ushort)(buffer[2] * 256 + buffer[3]));
                }
                else
                {
                    registros.Add((ushort)(buffer[1] * 256 + buffer[0]));
                    registros.Add((ushort)(buffer[3] * 256 + buffer[2]));
                }
            }
            else
            {
                if (invertir)
                {
                    registros.Add((ushort)(buffer[2] * 256 + buffer[3]));
                    registros.Add((ushort)(buffer[0] * 256  + buffer[1]));                    
                }
                else
                {
                    registros.Add((ushort)(buffer[3] * 256 + buffer[2]));
                    registros.Add((ushort)(buffer[1] * 256  + buffer[0]));
                }
            }
            return registros;
        }
    }
}
