// Stand-in for the application server (not rebuilt): listens on the loopback address and speaks
// the .NET Message Framing protocol as the NetTcpBinding client does with SecurityMode.None, one
// KNmTraslService per connection (the session).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmTraslBD.ServiceReference;

namespace AppServer
{
    public class AppServerHost
    {
        const string Namespace = "http://kactus";
        readonly TcpListener listener;
        readonly int idleSeconds;
        readonly TextWriter log;
        readonly ConcurrentDictionary<string, object> providers = new ConcurrentDictionary<string, object>();
        readonly BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);

        public AppServerHost(int port, int idleSeconds, TextWriter log)
        {
            this.idleSeconds = idleSeconds;
            this.log = TextWriter.Synchronized(log);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Stop() => listener.Stop();

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { } // Stop
        }

        void Serve(TcpClient client)
        {
            var service = new KNmTraslService(providers);
            var encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            using (client)
            {
                client.ReceiveTimeout = idleSeconds * 1000;
                Stream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        switch (ReadByte(stream))
                        {
                            // The two version bytes are skipped unchecked in this stub, while a
                            // WCF net.tcp listener answers a framing version it does not support
                            // with a Fault record.
                            case 0x00: ReadBytes(stream, 2); break;                    // version
                            case 0x01: case 0x03: ReadByte(stream); break;             // mode, known encoding
                            // The via is read but never matched against an endpoint, so any path
                            // is served here; a WCF net.tcp listener refuses an unknown via with
                            // an EndpointNotFound fault.
                            case 0x02: ReadBytes(stream, ReadSize(stream)); break;     // via
                            case 0x0C: stream.WriteByte(0x0B); break;                  // preamble end: ack
                            case 0x06:                                                 // sized envelope
                                Message request = encoder.ReadMessage(new ArraySegment<byte>(ReadBytes(stream, ReadSize(stream))), buffers);
                                ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(service, request), int.MaxValue, buffers);
                                stream.WriteByte(0x06);
                                WriteSize(stream, reply.Count);
                                stream.Write(reply.Array, reply.Offset, reply.Count);
                                buffers.ReturnBuffer(reply.Array);
                                break;
                            case 0x07:                                                 // end
                                log.WriteLine($"Sesión terminada: {service.User}");
                                stream.WriteByte(0x07);
                                return;
                            default:
                                log.WriteLine($"Sesión terminada: {service.User} (registro desconocido)");
                                return;
                        }
                    }
                }
                catch (IOException)
                {
                    log.WriteLine($"Sesión terminada: {service.User} (inactividad o conexión perdida)");
                }
            }
        }

        Message Dispatch(KNmTraslService service, Message request)
        {
            string action = request.Headers.Action;
            string op = action.Substring(action.LastIndexOf('/') + 1);
            Message reply;
            try
            {
                MethodInfo method = typeof(IKNmTraslWCF).GetMethod(op);
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = new object[parameters.Length];
                XmlDictionaryReader body = request.GetReaderAtBodyContents();
                body.ReadStartElement(op, Namespace);
                ParameterInfo[] arrived = parameters.Where(p => !p.IsOut).ToArray();
                foreach (ParameterInfo p in arrived)
                    args[p.Position] = Serializer(p.ParameterType, p.Name).ReadObject(body);
                log.WriteLine($"{op} usuario={service.User} " + string.Join(" ", arrived.Select(p => $"{p.Name}={Format(args[p.Position])}")));
                object result = method.Invoke(service, BindingFlags.DoNotWrapExceptions, null, args, null);
                reply = Message.CreateMessage(request.Version, action + "Response", new ReplyBody(op, method, result, args));
            }
            catch (Exception e)
            {
                // Here any exception, not only a FaultException, becomes a fault carrying its own
                // message; a WCF service host by default hides the message of other exceptions
                // behind a generic internal-error text unless exception details are switched on.
                reply = Message.CreateMessage(request.Version, new FaultCode("Sender", "http://www.w3.org/2003/05/soap-envelope"),
                    e.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(Type type, string name) =>
            new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Namespace, new[] { typeof(object[]) });

        static string Format(object value) =>
            value is object[] items ? "[" + string.Join(", ", items.Select(Format)) + "]"
            : value is string text ? $"\"{text}\"" : value?.ToString() ?? "null";

        /// <summary>The reply body: OpResult first (unless void), then each out and ref parameter.</summary>
        class ReplyBody : BodyWriter
        {
            readonly string op;
            readonly MethodInfo method;
            readonly object result;
            readonly object[] args;

            public ReplyBody(string op, MethodInfo method, object result, object[] args) : base(true)
            {
                this.op = op;
                this.method = method;
                this.result = result;
                this.args = args;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(op + "Response", Namespace);
                if (method.ReturnType != typeof(void))
                    Serializer(method.ReturnType, op + "Result").WriteObject(writer, result);
                foreach (ParameterInfo p in method.GetParameters().Where(p => p.ParameterType.IsByRef))
                    Serializer(p.ParameterType, p.Name).WriteObject(writer, args[p.Position]);
                writer.WriteEndElement();
            }
        }

        static int ReadByte(Stream stream)
        {
            int b = stream.ReadByte();
            if (b < 0) throw new EndOfStreamException();
            return b;
        }

        static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            stream.ReadExactly(bytes);
            return bytes;
        }

        /// <summary>A size is 7 bits a byte, lowest group first; a set high bit means more follows.</summary>
        static int ReadSize(Stream stream)
        {
            int size = 0, shift = 0, b;
            do
            {
                b = ReadByte(stream);
                size |= (b & 0x7F) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            return size;
        }

        static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7)
                stream.WriteByte((byte)(size | 0x80));
            stream.WriteByte((byte)size);
        }
    }
}
