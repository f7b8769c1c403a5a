/*
 * Talks Modbus TCP to one device. Read, Write and ReadFileRec build a request that starts with the
 * unit byte and the function code. EnvioRespuestaR sends it, retrying when an exception occurs.
 * EnvioRespuesta connects on demand, prefixes the transaction, protocol and length fields, and
 * returns the reply body that follows the 6-byte header. That body begins with the unit byte, so
 * callers find the function code at index 1. Failures come back as an empty or short list rather
 * than an exception, and each caller rejects them by checking the length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;


namespace Supervisor
{
public class ModbusTCP
{
        private const byte MODBUS_FC_READ_FILE_RECORD = 20;


        private TcpClient conexion;
        private byte esclavo;
        private string destino;
        ushort puerto;
        /// <summary>
        /// Transaction identifier, incremented for each message built; as a ushort it wraps from
        /// 65535 to 0.
        /// </summary>
        private ushort identificador;
        /// <summary>
        /// Read timeout in milliseconds, set on the stream before each exchange.
        /// </summary>
        private Int32 timeout;

        public ModbusTCP(string sip = "", ushort _puerto = 502, byte _esclavo = 1)
        {
            destino = sip;
            esclavo = _esclavo;
            puerto = _puerto;
            identificador = 1;
            timeout = 6000;
            conexion = new TcpClient();
        }

        /// <summary>
        /// Returns at once when already connected. Otherwise it waits up to 5 seconds for the
        /// connection and returns false on a timeout or any exception.
        /// </summary>
        public bool Conectar()
        {
            if (Conectado)
            {
                return true;
            }

            try
            {
                IAsyncResult ar = conexion.BeginConnect(destino, puerto, null, null);
                bool success = ar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5)); // establecemos time out de 5 segundos en el intento de conexion

                // A TcpClient that failed to connect cannot be reused, so every failure path
                // closes it and replaces it with a fresh one through Desconectar.
                if (!success)
                {
                    Desconectar();
                    return false;
                }
                conexion.EndConnect(ar);
            }
            catch
            {
                Desconectar();
                return false;
            }

            return Conectado;
        }

        /// <summary>
        /// Always leaves a fresh unconnected TcpClient in place for the next Conectar, and always
        /// returns true.
        /// </summary>
        public bool Desconectar()
        {
            if (conexion.Client != null)
            {
                conexion.Close();
            }
            conexion = new TcpClient();
            return true;
        }
        public bool Conectado
        {
            get { return conexion.Connected; }
        }

        public byte Esclavo
        {
            get
            {
                return esclavo;
            }
            set
            {
                esclavo = value;
            }
        }
    /// <summary>
    /// Crea un mensaje TCP
    /// </summary>
    private List<byte> CrearMensajeTCP(List<byte> mensajeApp)
        {
            List<byte> mensajeTCP = new List<byte>();

            // The length field counts the whole of mensajeApp, including the unit byte. The id is
            // written before identificador advances.
            mensajeTCP.AddRange(Endians.Uint16ToArray(identificador));
            identificador++;
            mensajeTCP.AddRange(Endians.Uint16ToArray(0));
            mensajeTCP.AddRange(Endians.Uint16ToArray((ushort)mensajeApp.Count()));

            mensajeTCP.AddRange(mensajeApp);

            return mensajeTCP;
        }
        /// <summary>
        /// Lee datos desde el modbus TCP
        /// </summary>
        public List<UInt16> Read(byte funcion, UInt16 inicio,UInt16 tamano)
        {
            // The request carries a start address and a register count after the function code.
            List<UInt16> datosLeidos = new List<ushort>();

            List<byte> mensaje = new List<byte>();
            mensaje.Add(esclavo);
            mensaje.Add(funcion);
            mensaje.AddRange(Endians.Uint16ToArray(inicio));
            mensaje.AddRange(Endians.Uint16ToArray(tamano));

            List<byte> ldatos=EnvioRespuestaR(mensaje);

            // The reply is the unit byte, the function code and a byte count, then the registers.
            // Reading 10 registers therefore expects 3+20 = 23 bytes. Any other length, such as an
            // empty list after a failure, gives an empty result.
            if (ldatos.Count() != tamano * 2 + 3)
                return datosLeidos;

            byte[] datos = ldatos.ToArray();

            for (int i=0;i< tamano;i++)
            {
                datosLeidos.Add(Endians.ArrayRegistro(datos,3+i*2, false));
            }
            return datosLeidos;
        }

        /// <summary>
        /// Escribe datos en el modbus TCP
        /// </summary>
        public bool Write(byte funcion, UInt16 inicio, List<UInt16> datos)
        {
            List<byte> mensaje = new List<byte>();
            mensaje.Add(esclavo);
            mensaje.Add(funcion);
            mensaje.AddRange(Endians.Uint16ToArray(inicio));
            // Function 6 sends only the first value. Every other code is sent in function-16
            // layout: quantity, byte count, then each value.
            if (funcion==06)
            {
                mensaje.AddRange(Endians.Uint16ToArray(datos[0]));
            }
            else
            {
                mensaje.AddRange(Endians.Uint16ToArray((UInt16)datos.Count()));
                mensaje.Add((byte)(datos.Count() * 2));
                foreach (UInt16 v in datos)
                {
                    mensaje.AddRange(Endians.Uint16ToArray(v));
                }
            }
            List<byte> ldatos = EnvioRespuestaR(mensaje);

            // A write reply of 6 bytes holds the unit byte, the function code and four
            // address/value bytes. Anything shorter fails, including the empty list returned on
            // failure.
            if (ldatos.Count() < 6)
                return false;

            // Only a reply function code of 6 or 16 counts as success.
            if (ldatos[1]== 06)
            {
                return true;
            }
            if (ldatos[1] == 16)
            {
                return true;
            }
           
            return false;
        }
        /// <summary>
        /// Sends one sub-request: byte count 7, reference type 6, file number, record number and
        /// record length maxSize.
        /// </summary>
        public List<byte> ReadFileRec(UInt16 fichero, UInt16 registro,UInt16 maxSize)
        {
            List<byte> datosLeidos = new List<byte>();

            List<byte> mensaje = new List<byte>();
            mensaje.Add(esclavo);
            mensaje.Add(MODBUS_FC_READ_FILE_RECORD);
            mensaje.Add(0x07);
            mensaje.Add(0x06);
            mensaje.AddRange(Endians.Uint16ToArray(fichero));
            mensaje.AddRange(Endians.Uint16ToArray(registro));
            mensaje.AddRange(Endians.Uint16ToArray(maxSize));

            List<byte> ldatos = EnvioRespuestaR(mensaje);

            byte[] datos = ldatos.ToArray();

            int ltotal = datos.Count();

            if (ltotal < 5)
                return datosLeidos;

            // The reply is laid out as unit, function, response length, sub-response length and
            // reference type, followed by the data. Only reference type 6 is accepted.
            if (datos[4] != 6)
                return datosLeidos;

            // Accepts only a single sub-response that fills the whole response.
            if (datos[3] != datos[2] - 1)
                return datosLeidos;

            // The sub-response length includes the reference-type byte. So datos[2]=10 and
            // datos[3]=9 give 8 data bytes, read from index 5.
            int tamano = datos[3] - 1;


            for (int i = 0; i < tamano; i++)
            {
                datosLeidos.Add(datos[5 + i]);
            }
            return datosLeidos;
        }

        /// <summary>
        /// Retries only when EnvioRespuesta throws, for example on a read timeout, and reconnects
        /// before each new attempt. An empty reply without an exception is returned at once. After
        /// intentos failed attempts it returns an empty list.
        /// </summary>
        private List<byte> EnvioRespuestaR(List<byte> mensaje, int intentos = 3)
        {
            int i = 0;

            while (i < intentos)
            {
                try
                {
                    List<byte> ldatos = EnvioRespuesta(mensaje);

                    return ldatos;
                }
                catch
                {
                    Desconectar();
                }
                i++;
            }
            return new List<byte>();
        }
        /// <summary>
        /// Connects if needed, sends one framed request, reads the 6-byte header and then exactly
        /// length bytes. Returns that body, or an empty list on any early exit.
        /// </summary>
        private List<byte> EnvioRespuesta(List<byte> mensaje)
        {
            List<byte> datos = new List<byte>();

            if (!Conectar())
                return datos;

            NetworkStream stream = conexion.GetStream();
            // A read that waits longer than this throws an IOException, which EnvioRespuestaR
            // turns into a reconnect and retry.
            stream.ReadTimeout = timeout;

            if (!stream.CanWrite)
                return datos;

            byte[] pmensaje = CrearMensajeTCP(mensaje).ToArray();
            // This local shadows the field, which CrearMensajeTCP has already advanced. Reading it
            // from the packet makes the check use the id actually sent.
            UInt16 identificador = Endians.ArrayRegistro(pmensaje, 0, true);
            stream.Write(pmensaje, 0, pmensaje.Length);

            if (!stream.CanRead)
                return datos;

            byte[] buffer = new byte[6];

            // The header is 6 bytes. A stream that ends before them is treated as no reply.
            if (LeerCompleto(stream, buffer) != 6)
                return datos;

            if (Endians.ArrayRegistro(buffer, 0, true) != identificador)
                return datos;

            int length = Endians.ArrayRegistro(buffer, 4, true);
            // The length field counts from the unit byte onwards. Values below 2 or above 255 are
            // treated as no reply, which also bounds the buffer allocated next.
            if (length<2 || length>255)
                return datos;

            byte[] inbuffer = new byte[length];

            if (LeerCompleto(stream, inbuffer) != length)
                return datos;

            return inbuffer.ToList<byte>(); 
        }

        /// <summary>
        /// Reads until buffer is full, since a reply may come in several pieces. Returns fewer bytes
        /// only if the stream ends first.
        /// </summary>
        private static int LeerCompleto(NetworkStream stream, byte[] buffer)
        {
            int n, leidos;
            // Each pass asks only for the space still free. A first read of 4 bytes into a 6-byte
            // buffer leads to a second read for the last 2.
            for (n = 0; n < buffer.Length; n += leidos)
                if ((leidos = stream.Read(buffer, n, buffer.Length - n)) == 0) break;
            return n;
        }
    }

}
