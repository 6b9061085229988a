namespace Example {
    using System;
    using System.Linq;
    using KNmSolctBD;
    
    
    /// <summary>
    /// The desktop caller's part. Arguments: server (host:port), service path, user, password, then
    /// the values to send through Generic.
    /// </summary>
    public class Program {
        
        public static void Main(string[] args) {
            KNmSolct client = new KNmSolct();
            client.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int result = client.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + result + " " + error);
            if (result == 0) {
                Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());
                object values;
                result = client.Generic(args.Skip(4).ToArray<object>(), out values);
                Console.WriteLine("Generic: " + result + " " + string.Join(", ", (object[])values));
            }
            client.Dispose();
        }
    }
}
