/*
 * Models one device variable: its register position, a write flag, a size and a type, with the
 * current value kept as text. Registros converts between that text and the device's 16-bit
 * registers. It handles the BYTE, UINT16, DATETIME, FLOAT, TEXTO, BOOL and IP types; every other
 * type gives an empty register list and a value marked invalid. Definicion and the string
 * constructor both use the type names from STipo and TipoS, which map each enum member to a name
 * and back. ToString reports an invalid type or undecoded data before returning the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Supervisor
{
internal class Valor
{
    /// <summary>
    /// TERROR marks an unknown type. Valido is false only for it.
    /// </summary>
    public enum TTipo : int
    {
        TERROR = 0,
        TBYTE,
        TUINT16,
        TUINT32,
        TUINT64,
        TCHAR,
        TINT16,
        TINT32,
        TINT64,
        TDATETIME,
        TFLOAT,
        TTEXTO,
        TBOOL,
        TMATRIZ,
        TUINT32INV,
        TINT32INV,
        TIP,
        TTEXTO128,
        TMATRIZ81,
        TFLOATINV,
        TUINT64INV,
        TINT64INV,
        TTEXTO16,
        TMATRIZ22,
        TMATRIZ96
    };

        public ushort posicion;
        public bool escritura;
        /// <summary>
        /// Only the TTEXTO conversion reads this, as the number of characters packed two per
        /// register.
        /// </summary>
        public ushort tamano;
        public TTipo tipo;


        /// <summary>
        /// Text form of the value. Set and the Registros setter write it; the Registros getter
        /// parses it.
        /// </summary>
        private string valor;

        /// <summary>
        /// Becomes true only when a Registros set decodes the registers. Set leaves it alone, so a
        /// value given only through Set still shows as "Dato invalido".
        /// </summary>
        bool datoValido;

        /// <summary>
        /// Starts with placeholder text and datoValido false until the first successful Registros
        /// set.
        /// </summary>
        public Valor(ushort _posicion, bool _escritura, ushort _tamano, TTipo _tipo)
    {
        posicion=_posicion;
        escritura=_escritura;
        tamano=_tamano;
        tipo = _tipo;
        valor = "No INICIALIZADO";

        datoValido = false;

    }

    /// <summary>
    /// Fields come in the order position, access, size, type, unlike Definicion's order of type,
    /// position, size, access. Any access text other than "W" means read-only. An unknown type name
    /// gives TERROR. A non-numeric position or size makes UInt16.Parse throw, and datoValido keeps
    /// its default false.
    /// </summary>
    public Valor(string spos, string sescritura, string stamano, string stipo)
        {
            tipo = TipoS(stipo);
            posicion = UInt16.Parse(spos);
            tamano = UInt16.Parse(stamano);
            escritura = sescritura == "W";
            valor = "No INICIALIZADO";

        }

        public bool Valido
    {
        get { return tipo != TTipo.TERROR; }
    }

        /// <summary>
        /// Turns a UINT32 into IP when nombre contains any of the listed fragments, so its two
        /// registers are shown and sent as a dotted quad. The match is a case-sensitive substring
        /// check, and other types are left unchanged.
        /// </summary>
        public void RevisarTipo(string nombre)
        {
            if (tipo==TTipo.TUINT32)
            {
                if (nombre.Contains(".IP")|| nombre.Contains(".TCP.Mascara")|| nombre.Contains(".TCP.Gateway")|| nombre.Contains(".TCP.DNS")|| nombre.Contains(".Ethernet.Mascara")|| nombre.Contains(".Ethernet.Gateway"))
                  tipo = TTipo.TIP;
            }
        }

    /// <summary>
    /// A writable UINT16 at position 100 with size 1 gives "UINT16,100,1,W". The type name comes
    /// from STipo, so TipoS can read it back.
    /// </summary>
    public string Definicion
    {
        get { return STipo(tipo) + ","+posicion.ToString()+ ","+ tamano.ToString() + ","+(escritura?"W":"R"); }
    }
    public override string ToString()
    {
        // An invalid type is reported before undecoded data, so a TERROR value never shows its
        // text.
        if (!Valido)
            return "Tipo no valido";
        if (!datoValido)
            return "Dato invalido";

        return valor;
    }

    /// <summary>
    /// Each member has its own name, and TipoS maps every name back to it. Note that TTEXTO128 is
    /// written as "TEXTO2", not after its member name.
    /// </summary>
    private string STipo(TTipo t)
    {
        switch(t)
            {
                case TTipo.TERROR:
                    return "UNDEF";
                case TTipo.TBYTE:
                    return "BYTE";
                case TTipo.TUINT16:
                    return "UINT16";
                case TTipo.TUINT32:
                    return "UINT32";
                case TTipo.TUINT64:
                    return "UINT64";
                case TTipo.TCHAR:
                    return "CHAR";
                case TTipo.TINT16:
                    return "INT16";
                case TTipo.TINT32:
                    return "INT32";
                case TTipo.TINT64:
                    return "INT64";
                case TTipo.TDATETIME:
                    return "DATETIME";
                case TTipo.TFLOAT:
                    return "FLOAT";
                case TTipo.TTEXTO:
                    return "TEXTO";
                case TTipo.TBOOL:
                    return "BOOL";
                case TTipo.TMATRIZ:
                    return "MATRIZ";
                case TTipo.TUINT32INV:
                    return "UINT32INV";
                case TTipo.TINT32INV:
                    return "INT32INV";
                case TTipo.TIP:
                    return "IP";
                case TTipo.TTEXTO128:
                    return "TEXTO2";
                case TTipo.TMATRIZ81:
                    return "MATRIZ_81";
                case TTipo.TFLOATINV:
                    return "FLOATINV";
                case TTipo.TUINT64INV:
                    return "UINT64INV";
                case TTipo.TINT64INV:
                    return "INT64INV";
                case TTipo.TTEXTO16:
                    return "TEXTO16";
                case TTipo.TMATRIZ22:
                    return "MATRIZ_22";
                case TTipo.TMATRIZ96:
                    return "MATRIZ_96";
                default:
                    return "UNDEF";
                  
            }

    }
    /// <summary>
    /// Names must match exactly, including case. Any unknown name gives TERROR, which makes Valido
    /// false.
    /// </summary>
    private TTipo TipoS(string t)
    {
        switch (t)
        {
            case "UNDEF":
                return TTipo.TERROR ;
            case "BYTE":
                return TTipo.TBYTE;
            case "UINT16":
                return TTipo.TUINT16 ;
            case "UINT32":
                return TTipo.TUINT32 ;
            case "UINT64":
                return TTipo.TUINT64 ;
            case "CHAR":
                return TTipo.TCHAR ;
            case "INT16":
                return TTipo.TINT16 ;
            case "INT32":
                return TTipo.TINT32 ;
            case "INT64":
                return TTipo.TINT64 ;
            case "DATETIME":
                return TTipo.TDATETIME ;
            case "FLOAT":
                return TTipo.TFLOAT ;
            case "TEXTO":
                return TTipo.TTEXTO ;
            case "BOOL":
                return TTipo.TBOOL ;
            case "MATRIZ":
                return TTipo.TMATRIZ ;
            case "UINT32INV":
                return TTipo.TUINT32INV ;
            case "INT32INV":
                return TTipo.TINT32INV ;
            case "IP":
                return TTipo.TIP ;
            case "TEXTO2":
                return TTipo.TTEXTO128 ;
            case "MATRIZ_81":
                return TTipo.TMATRIZ81 ;
            case "FLOATINV":
                return TTipo.TFLOATINV ;
            case "UINT64INV":
                return TTipo.TUINT64INV ;
            case "INT64INV":
                return TTipo.TINT64INV ;
            case "TEXTO16":
                return TTipo.TTEXTO16 ;
            case "MATRIZ_22":
                return TTipo.TMATRIZ22 ;
            case "MATRIZ_96":
                return TTipo.TMATRIZ96 ;
            default:
                return TTipo.TERROR  ;
        }
    }

    /// <summary>
    /// Stores the text without checking it against the type. A text that does not parse fails only
    /// later, when Registros is read.
    /// </summary>
    public bool Set(string v)
    {
         valor = v;
            return true;
        }

    /// <summary>
    /// Unlike the setter, this getter catches nothing, so a text that does not parse makes the call
    /// throw.
    /// </summary>
    public List<UInt16> Registros
    {
        get
        {
                List<UInt16> l = new List<ushort>();

                switch (tipo)
                {
                    case TTipo.TERROR:
                        return l;
                       
                        
                    case TTipo.TBYTE:
                        // Produces one register holding the parsed number. Negative values or
                        // values above 65535 throw.
                        l.Add(UInt16.Parse(valor));
                    return l;


                    case TTipo.TUINT16:
                        l.Add(UInt16.Parse(valor));
                        return l;


                    case TTipo.TUINT32:

                    case TTipo.TUINT64:

                    case TTipo.TCHAR:

                    case TTipo.TINT16:

                    case TTipo.TINT32:

                    case TTipo.TINT64:
                        return l;

                    case TTipo.TDATETIME:
                        // Expects "D/M/Y h:m:s" with a single space. Sends six registers in the
                        // order year, month, day, hour, minute, second.
                        string[] partes = valor.Split(' ');
                        string[] fecha = partes[0].Split('/');
                        string[] hora = partes[1].Split(':');


                        l.Add(UInt16.Parse(fecha[2]));
                        l.Add(UInt16.Parse(fecha[1]));
                        l.Add(UInt16.Parse(fecha[0]));
                        l.Add(UInt16.Parse(hora[0]));
                        l.Add(UInt16.Parse(hora[1]));
                        l.Add(UInt16.Parse(hora[2]));
                        return l;
                    case TTipo.TFLOAT:

                        l = Endians.Float_ToReg(float.Parse(valor), false, true);
                        return l;


                    case TTipo.TTEXTO:
                        // Packs two characters per register, the first in the low byte, with i
                        // stepping up to tamano. For example, tamano 5 with "ABC" gives
                        // 'A'+'B'*256, 'C'+0 and 0, three registers. Text beyond tamano is
                        // dropped.
                        for (int i = 0; i < tamano; i += 2)
                        {
                            UInt16 q = (UInt16)(i < valor.Length ? valor[i] : '\0');
                            q += (UInt16)((i+1< valor.Length ? valor[i+1] : '\0')*256);
                            l.Add(q);
                        }
                        return l;

                    case TTipo.TBOOL:
                        // Only the exact text "True" gives 1. Anything else, including "true",
                        // gives 0.
                        l.Add((UInt16)(valor == bool.TrueString ? 1 : 0));
                        return l;

                    case TTipo.TMATRIZ:

                    case TTipo.TUINT32INV:

                    case TTipo.TINT32INV:
                        return l;

                    case TTipo.TIP:
                       string[] ip = valor.Split('.');
                       // Text "a.b.c.d" becomes c+d*256 in the first register and a+b*256 in the
                       // second.
                       l.Add((UInt16)(UInt16.Parse(ip[2]) + UInt16.Parse(ip[3]) * 256));
                        l.Add((UInt16)(UInt16.Parse(ip[0]) + UInt16.Parse(ip[1]) * 256));
                        return l;

                    case TTipo.TTEXTO128:

                    case TTipo.TMATRIZ81:

                    case TTipo.TFLOATINV:


                    case TTipo.TUINT64INV:

                    case TTipo.TINT64INV:


                    case TTipo.TTEXTO16:

                    case TTipo.TMATRIZ22:

                    case TTipo.TMATRIZ96:

                    default:
                        return l ;
                        
                }
        }
        set
        {
                // Marks the value valid first, then each type without a decoding clears the mark
                // again. An exception, such as a list that is too short, is caught and also clears
                // it. If it is thrown before the assignment, valor keeps its earlier text.
                datoValido = true;
                try
                {
                    switch (tipo)
                    {
                        case TTipo.TERROR:
                            datoValido = false;
                            return;

                        case TTipo.TBYTE:
                            // Only the first register is used. For BYTE the whole 16-bit value is
                            // shown, not just its low byte.
                            valor = value[0].ToString();
                            return;

                        case TTipo.TUINT16:
                            valor = value[0].ToString();
                            return;

                        case TTipo.TUINT32:
                            datoValido = false;
                            return;
                        case TTipo.TUINT64:
                            datoValido = false;
                            return;
                        case TTipo.TCHAR:
                            datoValido = false;
                            return;
                        case TTipo.TINT16:
                            datoValido = false;
                            return;

                        case TTipo.TINT32:
                            datoValido = false;
                            return;
                        case TTipo.TINT64:
                            datoValido = false;
                            return;
                        case TTipo.TDATETIME:
                            // Registers in the order year, month, day, hour, minute, second give
                            // day/month/year text, with the time fields padded to two digits. This
                            // is the layout the getter parses.
                            valor = value[2].ToString() + "/" + value[1].ToString() + "/" + value[0].ToString() + " " + value[3].ToString("00") + ":" + value[4].ToString("00") + ":" + value[5].ToString("00");
                            return;

                        case TTipo.TFLOAT:
                            // Formats with two decimals, so the getter later parses back the
                            // rounded value.
                            valor = Endians.Float(value, 0, false, true).ToString("0.00");
                            return;
                        case TTipo.TTEXTO:
                            // Takes the low byte, then the high byte, of each register. Stops at
                            // the first zero byte or at the end of the list, so characters stay
                            // within 0..255.
                            valor = "";
                            foreach (UInt16 c in value)
                            {
                                if (c % 256 == 0)
                                {
                                    break;
                                }
                                valor += ((char)(c % 256)).ToString();
                                if (c / 256 == 0)
                                {
                                    break;
                                }
                                valor += ((char)(c / 256)).ToString();
                            }
                           
                            return;

                        case TTipo.TBOOL:
                            // Any nonzero first register reads as true.
                            valor = value[0] > 0 ? bool.TrueString : bool.FalseString;
                            return;

                        case TTipo.TMATRIZ:
                            datoValido = false;
                            return;
                            
                        case TTipo.TUINT32INV:
                            datoValido = false;
                            return;
                            
                        case TTipo.TINT32INV:
                            datoValido = false;
                            return;
                            
                            
                        case TTipo.TIP:
                            // Reverses the getter's packing: the second register's low and high
                            // bytes give the first two parts, and the first register's give the
                            // last two.
                            valor = (value[1] % 256).ToString() + "."
                                    + (value[1] / 256).ToString() + "."
                                    + (value[0] % 256).ToString() + "."
                                    + (value[0] / 256).ToString();
                            return;
                            
                        case TTipo.TTEXTO128:
                            datoValido = false;
                            return;

                        case TTipo.TMATRIZ81:
                            datoValido = false;
                            return;

                        case TTipo.TFLOATINV:
                            datoValido = false;
                            return;

                        case TTipo.TUINT64INV:
                            datoValido = false;
                            return;
                            
                        case TTipo.TINT64INV:
                            datoValido = false;
                            return;
                            
                        case TTipo.TTEXTO16:
                            datoValido = false;
                            return;
                            
                        case TTipo.TMATRIZ22:
                            datoValido = false;
                            return;
                            
                        case TTipo.TMATRIZ96:
                            datoValido = false;
                            return;
                            
                        default:
                            datoValido = false;
                            return;
                    }
                }
                catch
                {
                    // For example, an empty list for UINT16 throws on value[0] and lands here.
                    datoValido = false;
                }
           
                

            }
        }
}


}
