// Part of the stand-in for the remote application server: one net.tcp connection, which is one
// session of the contract with its own login. It runs no SQL.
namespace AppServer {
    using System;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Xml;
    using KNmSolctBD.ServiceReference;
    
    
    public class Session : IRemoteDataService {
        
        private const string Namespace = "http://kactus";
        
        private static readonly Type[] KnownTypes = { typeof(object[]) };
        
        private TcpClient client;
        
        private NetworkStream stream;
        
        private string[] providers;
        
        /// <summary>
        /// Set by a successful ProgramLogin; every other operation needs it.
        /// </summary>
        private string user;
        
        private MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
        
        private BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
        
        public Session(TcpClient connection, string[] names) {
            client = connection;
            providers = names;
            stream = connection.GetStream();
        }
        
        /// <summary>
        /// Framing: the client's preamble is acknowledged with 0B, then each message comes and goes
        /// as 06 + size + payload, until the client's end record 07, which is answered with 07.
        /// </summary>
        public void Run() {
            using (client) {
                try {
                    ReadPreamble();
                    stream.WriteByte(0x0B);
                    int record;
                    while ((record = stream.ReadByte()) == 0x06) {
                        Message request = encoder.ReadMessage(new ArraySegment<byte>(ReadBytes(ReadSize())), buffers);
                        ArraySegment<byte> reply = encoder.WriteMessage(Answer(request), int.MaxValue, buffers);
                        stream.WriteByte(0x06);
                        int size = reply.Count;
                        for (; size >= 0x80; size >>= 7) {
                            stream.WriteByte((byte)(size | 0x80));
                        }
                        stream.WriteByte((byte)size);
                        stream.Write(reply.Array, reply.Offset, reply.Count);
                        buffers.ReturnBuffer(reply.Array);
                    }
                    if (record == 0x07) {
                        stream.WriteByte(0x07);
                    }
                    Console.WriteLine("Session closed by the client");
                }
                catch (IOException ex) {
                    Console.WriteLine("Session closed: " + ex.Message);
                }
            }
        }
        
        private void ReadPreamble() {
            int record;
            while ((record = stream.ReadByte()) != 0x0C) {
                switch (record) {
                    case 0x00:
                        ReadBytes(2);
                        break;
                    case 0x01:
                    case 0x03:
                        ReadBytes(1);
                        break;
                    case 0x02:
                        ReadBytes(ReadSize());
                        break;
                    default:
                        throw new IOException("Unexpected preamble record " + record);
                }
            }
        }
        
        private int ReadSize() {
            int size = 0;
            for (int shift = 0; ; shift += 7) {
                int value = ReadBytes(1)[0];
                size |= (value & 0x7F) << shift;
                if (value < 0x80) {
                    return size;
                }
            }
        }
        
        private byte[] ReadBytes(int count) {
            byte[] bytes = new byte[count];
            stream.ReadExactly(bytes, 0, count);
            return bytes;
        }
        
        /// <summary>
        /// Finds the operation by its Action, reads its in and ref parameters from the body in
        /// declaration order, calls it on this session, and answers with its result and its out and
        /// ref parameters, or with a fault carrying the exception's message.
        /// </summary>
        private Message Answer(Message request) {
            MethodInfo method = typeof(IRemoteDataService).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == request.Headers.Action);
            object[] args = new object[method.GetParameters().Length];
            XmlDictionaryReader body = request.GetReaderAtBodyContents();
            body.ReadStartElement(method.Name, Namespace);
            foreach (ParameterInfo parameter in method.GetParameters().Where(p => !p.IsOut)) {
                args[parameter.Position] = Serializer(parameter.ParameterType, parameter.Name).ReadObject(body);
            }
            Console.WriteLine(method.Name + "(" + string.Join(", ", args.Select(Format)) + ")");
            Message reply;
            try {
                if (user == null && method.Name != "ProgramLogin") {
                    throw new InvalidOperationException("La sesion no ha ingresado: llame primero a ProgramLogin");
                }
                object result = method.Invoke(this, args);
                reply = Message.CreateMessage(request.Version, method.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new ReplyWriter(method, result, args));
            }
            catch (Exception ex) {
                string reason = (ex is TargetInvocationException ? ex.InnerException : ex).Message;
                reply = Message.CreateMessage(request.Version, FaultCode.CreateSenderFaultCode(null), reason, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }
        
        private static DataContractSerializer Serializer(Type type, string name) {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Namespace, KnownTypes);
        }
        
        private static string Format(object value) {
            object[] array = value as object[];
            if (array != null) {
                return "{" + string.Join(", ", array.Select(Format)) + "}";
            }
            return value == null ? "null" : value.ToString();
        }
        
        /// <summary>
        /// Body of a reply: OpResponse holding OpResult, when not void, then the out and ref
        /// parameters in order.
        /// </summary>
        private class ReplyWriter : BodyWriter {
            
            private MethodInfo method;
            
            private object result;
            
            private object[] args;
            
            public ReplyWriter(MethodInfo operation, object value, object[] arguments) : base(true) {
                method = operation;
                result = value;
                args = arguments;
            }
            
            protected override void OnWriteBodyContents(XmlDictionaryWriter writer) {
                writer.WriteStartElement(method.Name + "Response", Namespace);
                if (method.ReturnType != typeof(void)) {
                    Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                }
                foreach (ParameterInfo parameter in method.GetParameters().Where(p => p.ParameterType.IsByRef)) {
                    Serializer(parameter.ParameterType, parameter.Name).WriteObject(writer, args[parameter.Position]);
                }
                writer.WriteEndElement();
            }
        }
        
        /// <summary>
        /// pDataIN holds { user, password }; a missing or empty one is refused with result 1.
        /// </summary>
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            pDataOUT = null;
            pStError = "";
            if (pDataIN == null || pDataIN.Length < 2 || pDataIN.Take(2).Any(v => string.IsNullOrEmpty(Convert.ToString(v)))) {
                pStError = "Usuario y clave son obligatorios";
                return 1;
            }
            user = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { user };
            return 0;
        }
        
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {
            ErrorCount = 0;
            return null;
        }
        
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData) {
            RecsOut = Params.Length;
            return Params;
        }
        
        public object AS_DataRequest(string ProviderName, object[] Data) {
            return Data;
        }
        
        public object AS_GetProviderNames() {
            return providers.ToArray<object>();
        }
        
        public object AS_GetParams(string ProviderName, ref object OwnerData) {
            return OwnerData;
        }
        
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
            return Row;
        }
        
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
        }
        
        public int Generic(object[] pDataIN, out object[] pDataOUT) {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }
        
        public DateTime BuscarFechaServidor() {
            return DateTime.Now;
        }
        
        public void ActualizarSalidas(string pStCodProg) {
        }
        
        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT) {
            pDataOUT = pArrPrograma;
        }
        
        public int GenerarRMT(object[] pDataIN) {
            return pDataIN.Length;
        }
        
        public void AsignaEmpresa(object[] pDataIN) {
        }
        
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError) {
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
