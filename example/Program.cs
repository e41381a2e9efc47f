// Plays the COM client's part: creates AppServerClient as COM would, connects, logs in, asks the
// server's date and makes one provider round trip. Arguments: host port user.
using System;
using System.Text;
using KactusAppServer;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Leaving the using block disposes the client, which closes its channel; later calls
            // would then fail.
            using (AppServerClient client = new AppServerClient())
            {
                // Host and port go in as strings; with fewer than two arguments args[1] throws
                // before any connection is made.
                client.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                // With no third argument the user is "", which the server refuses with code 1 and
                // an error text.
                int code = client.ProgramLogin(new object[] { args.Length > 2 ? args[2] : "" }, out dataOut, out error);
                Console.WriteLine("ProgramLogin: " + code + " " + string.Join(",", (object[])dataOut) + " " + error);
                if (code != 0)
                    return;
                Console.WriteLine("BuscarFechaServidor: " + client.BuscarFechaServidor());

                object ownerData = null, parameters = DBNull.Value;
                int errorCount, recsOut;
                // The bytes become the "Clientes" provider's packet. The client hands the server's
                // null result back as DBNull.Value.
                object applied = client.AS_ApplyUpdates("Clientes", Encoding.UTF8.GetBytes("cliente 1;cliente 2"), 0, out errorCount, ref ownerData);
                Console.WriteLine("AS_ApplyUpdates: " + (applied == DBNull.Value ? "DBNull" : applied) + ", ErrorCount " + errorCount);
                // DBNull parameters are sent as an empty array and the command text may be null.
                // The packet that comes back is the delta written just above, so "cliente
                // 1;cliente 2" is printed.
                object records = client.AS_GetRecords("Clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString((byte[])records));
            }
        }
    }
}
