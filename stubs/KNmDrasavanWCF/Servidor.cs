// Stands in for Kactus's WCF application server (KNmDrasavanWCF): net.tcp framing on 127.0.0.1, one session per connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using KNmDrasavanBD.ServiceReference;

namespace KNmDrasavanWCF
{
    public class Servidor
    {
        private const string Ns = "http://kactus";
        private readonly TcpListener listener;
        private readonly List<TcpClient> conexiones = new List<TcpClient>();
        private readonly BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
        public int Port { get; private set; }

        public static void Main(string[] args)
        {
            Servidor servidor = new Servidor(args.Length > 0 ? int.Parse(args[0]) : 8090);
            Console.WriteLine("KNmDrasavanWCF escuchando en net.tcp://127.0.0.1:" + servidor.Port + "/ (Enter para terminar)");
            if (Console.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            servidor.Stop();
        }

        public Servidor(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(Aceptar);
        }

        public void Stop()
        {
            listener.Stop();
            lock (conexiones)
            {
                conexiones.ForEach(c => c.Close());
            }
        }

        private async Task Aceptar()
        {
            try
            {
                while (true)
                {
                    TcpClient cliente = await listener.AcceptTcpClientAsync();
                    lock (conexiones)
                    {
                        conexiones.Add(cliente);
                    }
                    _ = Task.Run(() => Atender(cliente));
                }
            }
            catch (Exception)
            {
            }
        }

        private void Atender(TcpClient cliente)
        {
            try
            {
                Stream s = cliente.GetStream();
                int r;
                while ((r = s.ReadByte()) != 0x0C)
                {
                    if (r < 0 || r > 3)
                    {
                        return;
                    }
                    Leer(s, r == 2 ? Tamano(s) : r == 0 ? 2 : 1);
                }
                s.WriteByte(0x0B);

                MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                Servicio servicio = new Servicio();
                while ((r = s.ReadByte()) == 0x06)
                {
                    Message peticion = encoder.ReadMessage(new ArraySegment<byte>(Leer(s, Tamano(s))), buffers);
                    ArraySegment<byte> datos = encoder.WriteMessage(Despachar(servicio, peticion), int.MaxValue, buffers);
                    s.WriteByte(0x06);
                    for (int n = datos.Count; ; n >>= 7)
                    {
                        if (n < 0x80)
                        {
                            s.WriteByte((byte)n);
                            break;
                        }
                        s.WriteByte((byte)(n | 0x80));
                    }
                    s.Write(datos.Array, datos.Offset, datos.Count);
                }
                if (r == 0x07)
                {
                    s.WriteByte(0x07);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                cliente.Close();
            }
        }

        private static byte[] Leer(Stream s, int n)
        {
            byte[] b = new byte[n];
            s.ReadExactly(b);
            return b;
        }

        private static int Tamano(Stream s)
        {
            int valor = 0;
            for (int corrimiento = 0; ; corrimiento += 7)
            {
                int b = Leer(s, 1)[0];
                valor |= (b & 0x7F) << corrimiento;
                if (b < 0x80)
                {
                    return valor;
                }
            }
        }

        private static Message Despachar(Servicio servicio, Message peticion)
        {
            Message respuesta;
            try
            {
                MethodInfo metodo = typeof(IKNmDrasavanWCF).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == peticion.Headers.Action);
                Type[] conocidos = metodo.GetCustomAttributes<ServiceKnownTypeAttribute>().Select(k => k.Type).ToArray();
                ParameterInfo[] parametros = metodo.GetParameters();
                object[] args = new object[parametros.Length];

                XmlDictionaryReader reader = peticion.GetReaderAtBodyContents();
                reader.ReadStartElement(metodo.Name, Ns);
                foreach (ParameterInfo p in parametros.Where(p => !p.IsOut))
                {
                    args[p.Position] = new DataContractSerializer(Tipo(p), p.Name, Ns, conocidos).ReadObject(reader);
                }
                if (metodo.Name != "ProgramLogin" && servicio.Usuario == null)
                {
                    throw new FaultException("Sesion no iniciada");
                }
                object resultado = metodo.Invoke(servicio, args);

                respuesta = Message.CreateMessage(peticion.Version, metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Cuerpo(w =>
                {
                    w.WriteStartElement(metodo.Name + "Response", Ns);
                    if (metodo.ReturnType != typeof(void))
                    {
                        new DataContractSerializer(metodo.ReturnType, metodo.Name + "Result", Ns, conocidos).WriteObject(w, resultado);
                    }
                    foreach (ParameterInfo p in parametros.Where(p => p.ParameterType.IsByRef))
                    {
                        new DataContractSerializer(Tipo(p), p.Name, Ns, conocidos).WriteObject(w, args[p.Position]);
                    }
                    w.WriteEndElement();
                }));
            }
            catch (Exception e)
            {
                Exception error = e is TargetInvocationException ? e.InnerException : e;
                respuesta = Message.CreateMessage(peticion.Version, new FaultCode("Receiver"), error.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = peticion.Headers.MessageId;
            return respuesta;
        }

        private static Type Tipo(ParameterInfo p)
        {
            return p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
        }

        private class Cuerpo : BodyWriter
        {
            private readonly Action<XmlDictionaryWriter> escribir;

            public Cuerpo(Action<XmlDictionaryWriter> escribir) : base(true)
            {
                this.escribir = escribir;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                escribir(writer);
            }
        }
    }
}
