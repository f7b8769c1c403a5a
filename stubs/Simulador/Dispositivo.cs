// Stand-in for the device, not the device itself: a small Modbus TCP server on 127.0.0.1 that keeps
// the device's registers, its value map (mapa.txt) and its two flash memories in memory, framed as
// src/ModbusTCP.cs frames requests and replies. Anything it cannot serve gets an exception reply.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Simulador
{
    public class Dispositivo
    {
        public const byte Flash0 = 251;
        public const byte Flash1 = 252;

        public readonly ushort[] registros = new ushort[65536];
        // Cada memoria guarda el registro escrito v como los bytes v%256 y v/256.
        public readonly byte[][] flash = { new byte[0x20000], new byte[0x20000] };
        // tipo, tamano, escritura, nombre de cada valor
        public readonly List<string[]> mapa = new List<string[]>();

        // Si se pone, cada respuesta sale en dos trozos, como la de un equipo que no la envia de una vez
        public bool trocear;

        // CRC-16/MODBUS de lo escrito en las memorias desde la ultima confirmacion
        private ushort crc = 0xFFFF;
        private readonly TcpListener escucha;

        public Dispositivo(int puerto = 502)
        {
            foreach (byte[] memoria in flash)
                for (int i = 0; i < memoria.Length; i++)
                    memoria[i] = 0xFF;

            int posicion = 0;
            string fichero = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mapa.txt");
            foreach (string linea in File.ReadAllLines(fichero))
            {
                if (linea.Trim() == "" || linea.StartsWith("#"))
                    continue;
                string[] campos = linea.Split(',');
                for (int i = 4; i < campos.Length; i++)
                    registros[posicion + i - 4] = ushort.Parse(campos[i]);
                mapa.Add(campos);
                posicion += int.Parse(campos[1]);
            }
            registros[12] = (ushort)mapa.Count;

            escucha = new TcpListener(IPAddress.Loopback, puerto);
            escucha.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        }

        public void Iniciar()
        {
            escucha.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient cliente = escucha.AcceptTcpClient();
                        new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                    // Detener cierra la escucha
                }
            }) { IsBackground = true }.Start();
        }

        public void Detener()
        {
            escucha.Stop();
        }

        private void Atender(TcpClient cliente)
        {
            try
            {
                using (cliente)
                {
                    NetworkStream stream = cliente.GetStream();
                    byte[] cabecera = new byte[6];
                    while (Leer(stream, cabecera))
                    {
                        byte[] peticion = new byte[cabecera[4] * 256 + cabecera[5]];
                        if (!Leer(stream, peticion))
                            return;
                        byte[] respuesta;
                        lock (this)
                            respuesta = Responder(peticion);
                        byte[] trama = new byte[6 + respuesta.Length];
                        Array.Copy(cabecera, trama, 4);
                        trama[4] = (byte)(respuesta.Length / 256);
                        trama[5] = (byte)(respuesta.Length % 256);
                        respuesta.CopyTo(trama, 6);
                        int trozo = trocear ? trama.Length / 2 : trama.Length;
                        stream.Write(trama, 0, trozo);
                        if (trocear)
                        {
                            Thread.Sleep(50);
                            stream.Write(trama, trozo, trama.Length - trozo);
                        }
                    }
                }
            }
            catch (IOException)
            {
                // el cliente cerro la conexion
            }
        }

        private static bool Leer(NetworkStream stream, byte[] buffer)
        {
            int leidos = 0;
            while (leidos < buffer.Length)
            {
                int n = stream.Read(buffer, leidos, buffer.Length - leidos);
                if (n == 0)
                    return false;
                leidos += n;
            }
            return true;
        }

        // peticion: unidad, funcion y datos; devuelve la respuesta con la misma forma
        private byte[] Responder(byte[] p)
        {
            byte unidad = p[0];
            byte funcion = p[1];
            bool esFlash = unidad == Flash0 || unidad == Flash1;
            try
            {
                int direccion = p[2] * 256 + p[3];
                int valor = p[4] * 256 + p[5];
                if (funcion == 3)
                {
                    byte[] r = new byte[3 + valor * 2];
                    r[0] = unidad;
                    r[1] = funcion;
                    r[2] = (byte)(valor * 2);
                    for (int i = 0; i < valor; i++)
                    {
                        ushort v = LeerRegistro(unidad, direccion + i);
                        r[3 + i * 2] = (byte)(v / 256);
                        r[4 + i * 2] = (byte)(v % 256);
                    }
                    return r;
                }
                if (funcion == 6 && unidad == Flash1 && (direccion == 65535 || direccion == 65532 || direccion == 65533))
                {
                    bool aceptada = valor == crc;
                    Console.WriteLine("Confirmacion " + direccion + " con CRC " + valor.ToString("X4") + (aceptada ? " aceptada" : " rechazada, se esperaba " + crc.ToString("X4")));
                    crc = 0xFFFF;
                    if (aceptada)
                        return p;
                }
                else if (funcion == 6)
                {
                    EscribirRegistro(unidad, direccion, (ushort)valor);
                    return p;
                }
                else if (funcion == 16)
                {
                    for (int i = 0; i < valor; i++)
                        EscribirRegistro(unidad, direccion + i, (ushort)(p[7 + i * 2] * 256 + p[8 + i * 2]));
                    byte[] r = new byte[6];
                    Array.Copy(p, r, 6);
                    return r;
                }
                else if (funcion == 20 && !esFlash)
                {
                    // una sub-peticion de tipo 6: fichero en p[4..5], registro en p[6..7]
                    int fichero = valor;
                    string[] campos = mapa[p[6] * 256 + p[7]];
                    byte[] datos = null;
                    if (fichero == 7)
                        datos = new byte[] { byte.Parse(campos[0]), byte.Parse(campos[1]), (byte)(campos[2] == "1" ? 1 : 0) };
                    else if (fichero == 1)
                        datos = Encoding.GetEncoding("iso-8859-1").GetBytes(campos[3]);
                    if (datos != null)
                    {
                        byte[] r = new byte[5 + datos.Length];
                        r[0] = unidad;
                        r[1] = funcion;
                        r[2] = (byte)(datos.Length + 2);
                        r[3] = (byte)(datos.Length + 1);
                        r[4] = 6;
                        datos.CopyTo(r, 5);
                        return r;
                    }
                }
            }
            catch (Exception)
            {
                // direccion o registro fuera de rango, o peticion corta
            }
            return new byte[] { unidad, (byte)(funcion | 0x80), 2 };
        }

        private ushort LeerRegistro(byte unidad, int direccion)
        {
            if (unidad != Flash0 && unidad != Flash1)
                return registros[direccion];
            byte[] memoria = flash[unidad - Flash0];
            return (ushort)(memoria[direccion * 2] * 256 + memoria[direccion * 2 + 1]);
        }

        private void EscribirRegistro(byte unidad, int direccion, ushort v)
        {
            if (unidad != Flash0 && unidad != Flash1)
            {
                registros[direccion] = v;
                return;
            }
            byte[] memoria = flash[unidad - Flash0];
            memoria[direccion * 2] = (byte)(v % 256);
            memoria[direccion * 2 + 1] = (byte)(v / 256);
            foreach (byte b in new byte[] { (byte)(v % 256), (byte)(v / 256) })
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
        }

        static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 502;
            Dispositivo dispositivo = new Dispositivo(puerto);
            dispositivo.Iniciar();
            Console.WriteLine("Dispositivo simulado en 127.0.0.1:" + puerto + " con " + dispositivo.mapa.Count + " valores. Ctrl+C para terminar.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
