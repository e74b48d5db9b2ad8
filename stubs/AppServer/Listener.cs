// Stand-in for the application server: the net.tcp transport (security None, binary session
// encoding) that ServiceWrapper's channel speaks. One connection is one WCF session, served by
// its own KNmZenvetiaService; the database belongs to the whole server.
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
using System.Xml;
using Microsoft.Data.Sqlite;
using KNmZenvetiaBD.ServiceReference;

namespace AppServer
{
    public class Listener
    {
        const string Ns = "http://kactus";
        static readonly Type[] KnownTypes = { typeof(object[]) };
        static readonly Dictionary<string, MethodInfo> Operations = typeof(IKNmZenvetiaWCF).GetMethods()
            .ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);

        readonly TcpListener tcp;
        readonly List<TcpClient> clients = new List<TcpClient>();
        readonly int idleSeconds;
        internal readonly string User, Password;
        internal readonly SqliteConnection Db = new SqliteConnection("Data Source=:memory:");

        public Listener(int port, string user, string password, int idleSeconds = 600)
        {
            tcp = new TcpListener(IPAddress.Loopback, port);
            User = user;
            Password = password;
            this.idleSeconds = idleSeconds;
        }

        /// <summary>The port listened on; the system's choice when 0 was asked for.</summary>
        public int Port => ((IPEndPoint)tcp.LocalEndpoint).Port;

        public void Start()
        {
            Db.Open();
            tcp.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            tcp.Stop();
            lock (clients)
                clients.ForEach(c => c.Close());
            Db.Close();
        }

        void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = tcp.AcceptTcpClient();
                    lock (clients)
                        clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // Stop() ends the accept loop.
            }
        }

        void Serve(TcpClient client)
        {
            client.ReceiveTimeout = idleSeconds * 1000;
            var service = new KNmZenvetiaService(this);
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    ReadPreamble(stream);
                    stream.WriteByte(0x0B); // PreambleAck
                    while (true)
                    {
                        int record = stream.ReadByte();
                        if (record != 0x06) // anything but SizedEnvelope: End (0x07) or a closed stream
                        {
                            if (record == 0x07)
                                stream.WriteByte(0x07);
                            return;
                        }
                        Message request = encoder.ReadMessage(new ArraySegment<byte>(ReadBytes(stream, ReadSize(stream))), buffers);
                        ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(service, request), int.MaxValue, buffers);
                        stream.WriteByte(0x06);
                        WriteSize(stream, reply.Count);
                        stream.Write(reply.Array, reply.Offset, reply.Count);
                    }
                }
            }
            catch (IOException)
            {
                // Idle past idleSeconds, or the client went away: the session ends with the connection.
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                lock (clients)
                    clients.Remove(client);
            }
        }

        static void ReadPreamble(Stream stream)
        {
            while (true)
            {
                switch (stream.ReadByte())
                {
                    case 0x00: ReadBytes(stream, 2); break;              // Version
                    case 0x01: case 0x03: ReadBytes(stream, 1); break;   // Mode, KnownEncoding
                    case 0x02: ReadBytes(stream, ReadSize(stream)); break; // Via
                    case 0x0C: return;                                   // PreambleEnd
                    default: throw new IOException("unexpected preamble record");
                }
            }
        }

        static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = stream.ReadByte();
                if (b < 0)
                    throw new IOException("connection closed");
                size |= (b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                    return size;
            }
        }

        static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7)
                stream.WriteByte((byte)(size | 0x80));
            stream.WriteByte((byte)size);
        }

        static byte[] ReadBytes(Stream stream, int count)
        {
            var bytes = new byte[count];
            stream.ReadExactly(bytes);
            return bytes;
        }

        /// <summary>
        /// Calls the operation named by the Action header with the in and ref parameters of the body,
        /// and answers its result, out and ref parameters, or a fault with the error text.
        /// </summary>
        Message Dispatch(KNmZenvetiaService service, Message request)
        {
            string action = request.Headers.Action;
            Message reply;
            try
            {
                MethodInfo method = Operations[action];
                ParameterInfo[] parameters = method.GetParameters();
                ParameterInfo[] sent = parameters.Where(p => !p.IsOut).ToArray();
                var args = new object[parameters.Length];
                using (XmlDictionaryReader reader = request.GetReaderAtBodyContents())
                {
                    // An operation with no in or ref parameter sends an empty element.
                    if (!reader.IsEmptyElement)
                    {
                        reader.ReadStartElement();
                        foreach (ParameterInfo p in sent)
                            args[p.Position] = Serializer(p).ReadObject(reader);
                    }
                }
                Console.WriteLine($"{method.Name} {string.Join(" ", sent.Select(p => p.Name + "=" + Show(args[p.Position])))}");

                object result;
                try
                {
                    result = method.Invoke(service, args);
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException;
                }
                reply = Message.CreateMessage(request.Version, action + "Response", new ReplyWriter(method, result, args));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{action} fault: {ex.Message}");
                reply = Message.CreateMessage(request.Version, new FaultCode("Receiver"), ex.Message, action + "Response");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(ParameterInfo p) =>
            new DataContractSerializer(p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType, p.Name, Ns, KnownTypes);

        static string Show(object value) => value switch
        {
            null => "null",
            object[] items => "{" + string.Join(", ", items.Select(Show)) + "}",
            _ => value.ToString(),
        };

        /// <summary>Writes OpResponse: OpResult (unless void), then every out and ref parameter in signature order.</summary>
        class ReplyWriter : BodyWriter
        {
            readonly MethodInfo method;
            readonly object result;
            readonly object[] args;

            public ReplyWriter(MethodInfo method, object result, object[] args) : base(true)
            {
                this.method = method;
                this.result = result;
                this.args = args;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(method.Name + "Response", Ns);
                if (method.ReturnType != typeof(void))
                    new DataContractSerializer(method.ReturnType, method.Name + "Result", Ns, KnownTypes).WriteObject(writer, result);
                foreach (ParameterInfo p in method.GetParameters().Where(p => p.ParameterType.IsByRef))
                    Serializer(p).WriteObject(writer, args[p.Position]);
                writer.WriteEndElement();
            }
        }
    }
}
