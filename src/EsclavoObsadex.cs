/*
 * Drives one device over a ModbusTCP channel. It reads and writes flash pages and triggers install
 * actions by switching the channel's slave id to Flash0 or Flash1 and back. It also converts the
 * protected configuration block between SDatosProtegidosPrisma and registers. It keeps semantica,
 * a name-to-Valor map built from the device with IniciaCargaSemantica followed by
 * CargarSemanticaPaso for successive indices, or from a text file with LoadSemantica. LeerValor
 * and EscribirValor use that map to read and write values by name.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace Supervisor
{

    class EsclavoObsadex
    {

        /// <summary>
        /// Single channel shared by every call; the flash methods change its Esclavo for one
        /// request and then restore the saved id.
        /// </summary>
        private ModbusTCP canal;
        
        /// <summary>
        /// Keyed by value name; stays null until IniciaCargaSemantica or LoadSemantica runs, which
        /// LeerValor and EscribirValor check for.
        /// </summary>
        public Dictionary<string, Valor> semantica;

        // Slave ID de la memoria FLASH
        public const byte Flash0 = 251;
        /// <summary>
        /// Flash1 serves addresses of 0x10000 and above and receives the three install actions;
        /// Flash0 serves the lower range.
        /// </summary>
        public const byte Flash1 = 252;

        // direcciones de acciones
        const ushort DIRECCION_ACCION_INSTALACION_FIRMWARE = 65535;
        /// <summary>
        /// Like the firmware action address, these are single-register targets that a Confirmar
        /// method writes a CRC to on Flash1.
        /// </summary>
        const ushort DIRECCION_ACCION_INSTALACION_COMPLETA = 65532;
        const ushort DIRECCION_ACCION_INSTALACION_PROTECTED = 65533;

        // offset de comienzo de la flash
        public const ushort FlashData = 0XFE00;
        /// <summary>
        /// Number of registers in one flash page; LeerSerialFlash reads one such page starting at
        /// FlashData.
        /// </summary>
        public const ushort FlashPage = 64;

        

        // Posiciones en los registros protegidos del mismo PRISMA
        const ushort posicionPines = 3;
        /// <summary>
        /// Offsets match DatosEstructura's packing: registers 0-1 hold the serial, 2 the firmware,
        /// 3-18 the pins, 19-20 the date and 21-50 the fifteen floats, two registers each.
        /// </summary>
        const ushort posicionfecha = 19;
        const ushort posicionReferencias = 21;
        /// <summary>
        /// Unlike the other positions, this is used directly as a register address on the current
        /// slave, not as an offset into the flash page.
        /// </summary>
        const ushort posicionNumeroValores = 12;


        /// <summary>
        /// Filled by ObtenerProtegidos when LeerSerialFlash runs.
        /// </summary>
        public SDatosProtegidosPrisma protegido;        

        /// <summary>
        /// Register position given to the next value during a load from the device; each loaded
        /// value advances it by its size.
        /// </summary>
        private int posicionLeida;

        //======= Constructor =========
        public EsclavoObsadex(string sip = "", ushort _puerto=502, byte _esclavo=1)
        {
            // Only builds the channel; connecting is a separate Conectar call.
            canal = new ModbusTCP(sip, _puerto, _esclavo);
        }
        
        public bool Desconectar()
        {
            return canal.Desconectar();
        }

        public bool Conectar()
        {
            return canal.Conectar();
        }

        //======= Metodos publicos para Flash ============
        public List<ushort> DatosEstructura(SDatosProtegidosPrisma configuracion)
        {
            // Packs in the same register order that ObtenerProtegidos reads, but with no byte
            // swapping: serial low word first, firmware as is, then sixteen pins, the date and
            // fifteen floats, 51 registers in all.
            List<ushort> paquete = Endians.U32_ToReg(configuracion.serial, false);
            paquete.Add(configuracion.firmware);
            paquete.Add(Endians.I16_ToReg(configuracion.pin0, false));                      
            paquete.Add(Endians.I16_ToReg(configuracion.pin1, false));                      
            paquete.Add(Endians.I16_ToReg(configuracion.pin2, false));                      
            paquete.Add(Endians.I16_ToReg(configuracion.pin3, false));                      
            paquete.Add(Endians.I16_ToReg(configuracion.pin4, false));                      
            paquete.Add(Endians.I16_ToReg(configuracion.pin5, false));                      
            paquete.Add(Endians.I16_ToReg(configuracion.pin6, false));                      
            paquete.Add(Endians.I16_ToReg(configuracion.pin7, false));                      
            paquete.Add(Endians.I16_ToReg(configuracion.pin8, false));                      
            paquete.Add(Endians.I16_ToReg(configuracion.pin9, false));                      
            paquete.Add(Endians.I16_ToReg(configuracion.pin10, false));                      
            paquete.Add(Endians.I16_ToReg(configuracion.pin11, false));                      
            paquete.Add(Endians.I16_ToReg(configuracion.pin12, false));                      
            paquete.Add(Endians.I16_ToReg(configuracion.pin13, false));
            paquete.Add(Endians.I16_ToReg(configuracion.pin14, false));                      
            paquete.Add(Endians.I16_ToReg(configuracion.pin15, false));                      
            // Expects day/month/year with integer parts, and a missing part or a non-number
            // throws; 5/3/2021 packs as 5 + 3*256 + 2021*65536, so day and month must each fit in
            // one byte.
            string[] fecha = configuracion.fechaLinealizacion.Split('/');            
            paquete.AddRange(Endians.U32_ToReg((uint) (int.Parse(fecha[0]) + int.Parse(fecha[1]) * 256 + int.Parse(fecha[2]) * 65536), false));
            paquete.AddRange(Endians.Float_ToReg(configuracion.voltajeReferencia1, false, false));
            paquete.AddRange(Endians.Float_ToReg(configuracion.voltajeReferencia2, false, false));
            paquete.AddRange(Endians.Float_ToReg(configuracion.voltajeReferencia3, false, false));
            paquete.AddRange(Endians.Float_ToReg(configuracion.intensidadReferencia1, false, false));
            paquete.AddRange(Endians.Float_ToReg(configuracion.intensidadReferencia2, false, false));
            paquete.AddRange(Endians.Float_ToReg(configuracion.intensidadReferencia3, false, false));
            paquete.AddRange(Endians.Float_ToReg(configuracion.intensidadReferencia4, false, false));
            paquete.AddRange(Endians.Float_ToReg(configuracion.intensidadReferencia5, false, false));
            paquete.AddRange(Endians.Float_ToReg(configuracion.intensidadReferencia6, false, false));
            paquete.AddRange(Endians.Float_ToReg(configuracion.anguloReferencia1, false, false));
            paquete.AddRange(Endians.Float_ToReg(configuracion.anguloReferencia2, false, false));
            paquete.AddRange(Endians.Float_ToReg(configuracion.anguloReferencia3, false, false));
            paquete.AddRange(Endians.Float_ToReg(configuracion.anguloReferencia4, false, false));
            paquete.AddRange(Endians.Float_ToReg(configuracion.anguloReferencia5, false, false));
            paquete.AddRange(Endians.Float_ToReg(configuracion.anguloReferencia6, false, false));

            return paquete;
        }


        /// <summary>
        /// Decodes a flash page into protegido and byte-swaps every register first; it needs at
        /// least 51 registers, and firmware is set to 0 rather than taken from register 2.
        /// </summary>
        private void ObtenerProtegidos(List<ushort> registros)
        {
            protegido = new SDatosProtegidosPrisma();
            protegido.serial = Endians.U32(registros, 0);            
            protegido.firmware = 0;            
            protegido.pin0 = Endians.InvertirS(registros[posicionPines]);
            protegido.pin1 = Endians.InvertirS(registros[posicionPines+1]);
            protegido.pin2 = Endians.InvertirS(registros[posicionPines+2]);
            protegido.pin3 = Endians.InvertirS(registros[posicionPines+3]);
            protegido.pin4 = Endians.InvertirS(registros[posicionPines+4]);
            protegido.pin5 = Endians.InvertirS(registros[posicionPines+5]);
            protegido.pin6 = Endians.InvertirS(registros[posicionPines+6]);
            protegido.pin7 = Endians.InvertirS(registros[posicionPines+7]);
            protegido.pin8 = Endians.InvertirS(registros[posicionPines+8]);
            protegido.pin9 = Endians.InvertirS(registros[posicionPines+9]);
            protegido.pin10 = Endians.InvertirS(registros[posicionPines+10]);
            protegido.pin11 = Endians.InvertirS(registros[posicionPines+11]);
            protegido.pin12 = Endians.InvertirS(registros[posicionPines+12]);
            protegido.pin13 = Endians.InvertirS(registros[posicionPines+13]);
            protegido.pin14 = Endians.InvertirS(registros[posicionPines+14]);
            protegido.pin15 = Endians.InvertirS(registros[posicionPines+15]);
            protegido.voltajeReferencia1 = Endians.Float(registros, posicionReferencias + 0, true, false);
            protegido.voltajeReferencia2 = Endians.Float(registros, posicionReferencias + 2, true, false);
            protegido.voltajeReferencia3 = Endians.Float(registros, posicionReferencias + 4, true, false);
            protegido.intensidadReferencia1 = Endians.Float(registros, posicionReferencias + 6, true, false);
            protegido.intensidadReferencia2 = Endians.Float(registros, posicionReferencias + 8, true, false);
            protegido.intensidadReferencia3 = Endians.Float(registros, posicionReferencias + 10, true, false);
            protegido.intensidadReferencia4 = Endians.Float(registros, posicionReferencias + 12, true, false);
            protegido.intensidadReferencia5 = Endians.Float(registros, posicionReferencias + 14, true, false);
            protegido.intensidadReferencia6 = Endians.Float(registros, posicionReferencias + 16, true, false);
            protegido.anguloReferencia1 = Endians.Float(registros, posicionReferencias + 18, true, false);
            protegido.anguloReferencia2 = Endians.Float(registros, posicionReferencias + 20, true, false);
            protegido.anguloReferencia3 = Endians.Float(registros, posicionReferencias + 22, true, false);
            protegido.anguloReferencia4 = Endians.Float(registros, posicionReferencias + 24, true, false);
            protegido.anguloReferencia5 = Endians.Float(registros, posicionReferencias + 26, true, false);
            protegido.anguloReferencia6 = Endians.Float(registros, posicionReferencias + 28, true, false);

            // Reverses the date packing: 0x07E50305 splits into day 5, month 3 and year 2021,
            // giving 5/3/2021.
            uint fechaLinealizacion = Endians.U32(registros, posicionfecha);
            uint dia = fechaLinealizacion % 256;
            uint mes = (fechaLinealizacion/256) % 256;
            uint anyo = (fechaLinealizacion/65536);
            protegido.fechaLinealizacion = dia.ToString() + "/" + mes.ToString() + "/" + anyo.ToString();
        }
        
        public uint LeerSerialFlash()
        {
            // The saved slave id returns the channel to the normal device after the flash read;
            // protegido is overwritten as a side effect.
            byte slaveGuardado = canal.Esclavo;
            canal.Esclavo = Flash0;
            List<ushort> registros = canal.Read(3, FlashData, FlashPage);
            canal.Esclavo = slaveGuardado;
            ObtenerProtegidos(registros);
            return protegido.serial;
        }

        public List<ushort> LeerPaqueteFlash(int direccion)
        {
            byte slaveGuardado = canal.Esclavo;

            // Bit 16 of the address picks the flash bank and only the low 16 bits are sent, so
            // 0x1FE00 reads address 0xFE00 on Flash1.
            if (direccion >= 0x10000){
                canal.Esclavo = Flash1;
            }else{
                canal.Esclavo = Flash0;
            }
            List<ushort> paquete = canal.Read(3, (ushort) (direccion & 0xFFFF), FlashPage);
            canal.Esclavo = slaveGuardado;
            return paquete;
        }
        
        public ushort LeerFirma()
        {
            // Reads one register at address 0 from the current slave, not from either flash bank.
            List<ushort> paquete = canal.Read(3, 0, 1);
            return paquete[0];
        }

        public bool EscribirPaqueteFlash(int direccion, List<ushort> paquete)
        {
            byte slaveGuardado = canal.Esclavo;
            if (direccion >= 0x10000){
                canal.Esclavo = Flash1;
            }else{
                canal.Esclavo = Flash0;
            }
            // Function 16 writes the whole list starting at the low 16 bits of the address; the
            // slave id is restored whether or not Write reports success.
            bool ok = canal.Write(16, (ushort) (direccion & 0xFFFF), paquete);
            canal.Esclavo = slaveGuardado;
            return ok;
        }

        /// <summary>
        /// Writes the crc as one register with function 6 to the firmware-install action address on
        /// Flash1; the two Confirmar methods below differ only in the target address.
        /// </summary>
        public bool ConfirmarFlashInicial(ushort crc)
        {
            byte slaveGuardado = canal.Esclavo;
            canal.Esclavo = Flash1;
            List<ushort> paquete = new List<ushort>();
            paquete.Add(crc);
            bool ok = canal.Write(6, DIRECCION_ACCION_INSTALACION_FIRMWARE, paquete);
            canal.Esclavo = slaveGuardado;
            return ok;
        }

        public bool ConfirmarFlashCompleta(ushort crc)
        {
            byte slaveGuardado = canal.Esclavo;
            canal.Esclavo = Flash1;
            List<ushort> paquete = new List<ushort>();
            paquete.Add(crc);
            bool ok = canal.Write(6, DIRECCION_ACCION_INSTALACION_COMPLETA, paquete);
            canal.Esclavo = slaveGuardado;
            return ok;
        }

        public bool ConfirmarFlashProtegida(ushort crc)
        {
            byte slaveGuardado = canal.Esclavo;
            canal.Esclavo = Flash1;
            List<ushort> paquete = new List<ushort>();
            paquete.Add(crc);
            bool ok = canal.Write(6, DIRECCION_ACCION_INSTALACION_PROTECTED, paquete);
            canal.Esclavo = slaveGuardado;
            return ok;
        }


        //======= Metodos publicos para la Semantica
        public int IniciaCargaSemantica()
        {
            // Starts a fresh load: earlier entries are discarded and positions count again from 0.
            semantica = new Dictionary<string, Valor>();
            posicionLeida = 0;

            // El número de valores hay que leerlo de RAM
            // Los demas vienen de HD y esta protegida por la definicion del HD

            try
            {
                // Any exception gives 0, which callers see as no values to load.
                List<ushort> listaNumValores = canal.Read(3, posicionNumeroValores, 1);
                return listaNumValores[0];
            }
            catch
            {
                return 0;
            }
        }

        private Valor LeerDatosValor(ushort indice)
        {
            // File 7, record indice describes the value; exactly three bytes are expected: type,
            // size in registers, and a flag that counts as true when nonzero.
            List<byte> flags = canal.ReadFileRec(7, indice, 245);

            // On a reply of any other length, posicionLeida is left unchanged and a TERROR value
            // at the current position is returned.
            if (flags.Count() != 3)
                return new Valor((ushort)posicionLeida, false, 0, Valor.TTipo.TERROR);


            // Positions accumulate in index order: sizes 2 then 1 give positions 0 and 2 and leave
            // posicionLeida at 3, so steps must run in order and only once each.
            posicionLeida += flags[1];

            return new Valor((ushort)(posicionLeida - flags[1]), flags[2] > 0, flags[1], (Valor.TTipo)(flags[0]));


        }

        private string LeerNombreValor(ushort indice)
        {
            string nombre = "";
            // File 1 holds the name, one byte per character; each byte becomes the char with the
            // same code, and an empty reply gives an empty name.
            List<byte> letras = canal.ReadFileRec(1, indice, 245);

            if (letras.Count() == 0)
                return nombre;

            foreach (byte b in letras)
            {
                // si la letra es º no puedo ponerla en una cadena
                // la aceptan Label.Text y textBox.Text
                if (b == 0xBA) {
                    nombre += "º";
                } else {
                    nombre += ((Char)b).ToString();
                }
            }

            return nombre;
        }



        /// <summary>
        /// One load step reads the descriptor and then the name; posicionLeida has already advanced
        /// when a blank name makes the step fail, and a repeated name replaces the earlier entry.
        /// </summary>
        public bool CargarSemanticaPaso(ushort paso)
        {
            Valor vtemp = LeerDatosValor(paso);

            if (!vtemp.Valido)
                return false;

            string nombre = LeerNombreValor(paso);

            if (nombre == "")
                return false;

            vtemp.RevisarTipo(nombre);
            semantica[nombre] = vtemp;

            return true;
        }

        public bool GuardarSemantica(string nombre)
        {
            // Regrouping by position keeps one line per register position; when two values share a
            // position, the last one seen wins.
            Dictionary<ushort, string> porPosicion = new Dictionary<ushort, string>();

            // Creo un nuevo dictionary en el que la clave es la posicíon
            foreach (KeyValuePair<string, Valor> elemento in semantica )
            {
                // Each line is the value's Definicion, a comma and its name; LoadSemantica reads
                // the name back from the fifth comma-separated field.
                porPosicion[elemento.Value.posicion] = elemento.Value.Definicion + "," + elemento.Key;
            }

            // Escribo en el fichero de texto
            StreamWriter fich = new StreamWriter(nombre);
            if (fich == null)
                return false;

            // StreamWriter creates or overwrites the file; lines follow the dictionary's
            // enumeration order.
            foreach (KeyValuePair<ushort, string> posicion in porPosicion)
            {
                fich.WriteLine(posicion.Value);
            }
            fich.Close();

            return true;
        }

        public bool LoadSemantica(string fichero)
        {
            string linea;

            // The map is replaced before reading, so a failure part way through leaves it holding
            // only the lines read so far.
            semantica = new Dictionary<string, Valor>();
            StreamReader leer = null;

            try
            {
                leer = new StreamReader(fichero);
                if (leer == null)
                    return false;

                while ((linea = leer.ReadLine()) != null)
                {
                    string[] porciones = linea.Split(',');
                    // A line with fewer than five fields throws and the method returns false; a
                    // repeated name keeps its last line.
                    semantica[porciones[4]] = new Valor(porciones[1], porciones[3], porciones[2], porciones[0]);
                }
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (leer != null)
                    leer.Close();
            }

        }

        /// <summary>
        /// With actual false, the cached text from the last read is returned if it is not empty;
        /// otherwise the registers are read again.
        /// </summary>
        public string LeerValor(string nombreValor, bool actual=true)
        {
            if (semantica == null)
                return "Semantica desconocida";

            Valor v;

            try
            {
                // An unknown name is reported in the returned string instead of as an exception.
                v = semantica[nombreValor];
            }
            catch
            {
                return nombreValor + " no existe en semantica";
            }


            if (!actual)
            {
                if (v.ToString() != "")
                {
                    return v.ToString();
                }
            }


            // Reads tamano registers from posicion with function 3 and stores them in the Valor,
            // so its ToString reflects them.
            List<ushort> registros = canal.Read(3, v.posicion, v.tamano);
            v.Registros = registros;
            return v.ToString();

        }


        // Comprueba si coinciden los datos de memoria con los que pretende escribir.
        // Si coinciden no los escribe y devuelve el mismo valor que hubiera existido
        // Esto último es lo más corriente
        public string EscribirValor(string nombreValor, string valor)
        {
            if (semantica == null)
                return "Semantica desconocida";

            // Unlike LeerValor, an unknown name throws here from the dictionary indexer.
            Valor v = semantica[nombreValor];
            // The comparison uses the cached text, so no device read happens when that text is not
            // empty; equal text skips the write.
            if (LeerValor(nombreValor, false) == valor)
                return v.ToString();

            v.Set(valor);
            // Writes whatever v.Registros holds after Set, starting at v.posicion, with function
            // 16.
            bool ok = canal.Write(16, v.posicion, v.Registros);
            // A rejected write raises an exception instead of returning an error string.
            if (!ok)
                throw new Exception("el equipo no confirma la escritura");
            // With actual false, this returns the cached text when it is not empty rather than
            // reading the device again.
            return LeerValor(nombreValor, false);

        }


        /// <summary>
        /// Field order follows the register layout that DatosEstructura packs; fechaLinealizacion
        /// holds the date as day/month/year text.
        /// </summary>
        public struct SDatosProtegidosPrisma
        {
            public uint serial;
            public ushort firmware;
            public short pin0;
            public short pin1;
            public short pin2;
            public short pin3;
            public short pin4;
            public short pin5;
            public short pin6;
            public short pin7;
            public short pin8;
            public short pin9;
            public short pin10;
            public short pin11;
            public short pin12;
            public short pin13;
            public short pin14;
            public short pin15;
            public string fechaLinealizacion;
            public float voltajeReferencia1;
            public float voltajeReferencia2;
            public float voltajeReferencia3;
            public float intensidadReferencia1;
            public float intensidadReferencia2;
            public float intensidadReferencia3;
            public float intensidadReferencia4;
            public float intensidadReferencia5;
            public float intensidadReferencia6;
            public float anguloReferencia1;
            public float anguloReferencia2;
            public float anguloReferencia3;
            public float anguloReferencia4;
            public float anguloReferencia5;
            public float anguloReferencia6;
        }

       

    }
}
