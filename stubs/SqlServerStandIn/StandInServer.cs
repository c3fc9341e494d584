// SQL Server stand-in, not SQL Server: SQL Server cannot be had on these machines. It speaks the
// part of SQL Server's wire protocol (TDS 7.4, no TLS) that System.Data.SqlClient uses for this
// library's calls, on 127.0.0.1, and does the SQL work in an in-memory SQLite database.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class StandInServer
    {
        // Collation 0x00D00804 with sort id 0: Chinese_PRC_CI_AS, code page 936 for VARCHAR.
        static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };
        static readonly Encoding Ansi;
        const string ServerName = "SqlServerStandIn";
        readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        readonly TcpListener listener;

        static StandInServer()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Ansi = Encoding.GetEncoding(936);
        }

        /// <summary>Creates the schema's tables and listens on 127.0.0.1 at port (0: a free one).</summary>
        public StandInServer(int port, string schemaFile)
        {
            db.Open();
            // The same rule as dbo.FN_Resemble_order in src/AccountList.sql, which SQLite cannot run.
            db.CreateFunction("FN_Resemble_order", (string a, string b) => Resemble(a, b));
            db.CreateFunction("LEN", (string s) => s?.TrimEnd(' ').Length);
            // Only batches containing CREATE TABLE are run, with IDENTITY(1,1) keys turned into
            // SQLite autoincrement keys; every other batch of the schema file is skipped, where
            // SQL Server would run each batch.
            foreach (string batch in Regex.Split(File.ReadAllText(schemaFile), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Contains("CREATE TABLE", StringComparison.OrdinalIgnoreCase))
                {
                    using SqliteCommand cmd = db.CreateCommand();
                    cmd.CommandText = batch.Replace("int IDENTITY(1,1) PRIMARY KEY", "INTEGER PRIMARY KEY AUTOINCREMENT");
                    cmd.ExecuteNonQuery();
                }
            }
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _ = AcceptLoop();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Stop()
        {
            listener.Stop();
            lock (db) db.Dispose();
        }

        public static void Main(string[] args)
        {
            StandInServer server = new StandInServer(int.Parse(args[0]), args[1]);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        static int Resemble(string a, string b)
        {
            int n = 0;
            for (int i = 0; a != null && b != null && i < Math.Min(a.Length, b.Length); i++)
                if (a[i] == b[i]) n++;
            return n;
        }

        async Task AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            }
            catch (Exception) { } // the listener was stopped
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        byte[] msg = ReadMessage(stream, out byte type);
                        byte[] reply = type switch
                        {
                            0x12 => new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 0x02 },
                            0x10 => Login(),
                            0x01 => Run(Encoding.Unicode.GetString(msg, BitConverter.ToInt32(msg, 0), msg.Length - BitConverter.ToInt32(msg, 0)), new Dictionary<string, object>()),
                            0x03 => Rpc(msg),
                            _ => null
                        };
                        if (reply != null) Send(stream, reply);
                    }
                }
                catch (Exception e) when (e is IOException || e is EndOfStreamException || e is ObjectDisposedException) { }
            }
        }

        static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream body = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                byte[] part = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(part);
                body.Write(part);
            } while ((header[1] & 0x01) == 0);
            type = header[0];
            return body.ToArray();
        }

        static void Send(Stream stream, byte[] data)
        {
            MemoryStream packets = new MemoryStream();
            int pos = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(4096 - 8, data.Length - pos);
                packets.Write(new byte[] { 0x04, (byte)(pos + n == data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
                packets.Write(data, pos, n);
                pos += n;
            } while (pos < data.Length);
            stream.Write(packets.ToArray());
        }

        static byte[] Login()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((byte)0xE3); // ENVCHANGE collation
            w.Write((ushort)8);
            w.Write((byte)7);
            w.Write((byte)5);
            w.Write(Collation);
            w.Write((byte)0);
            w.Write((byte)0xAD); // LOGINACK
            w.Write((ushort)(1 + 4 + 1 + 2 * ServerName.Length + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(w, ServerName);
            w.Write(new byte[] { 15, 0, 0, 0 });
            Done(w, 0, 0, 0);
            return ms.ToArray();
        }

        byte[] Rpc(byte[] msg)
        {
            // Headers, 0xFFFF, procedure id (sp_executesql), option flags; then the parameters.
            int p = BitConverter.ToInt32(msg, 0) + 6;
            string sql = null;
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            while (p < msg.Length)
            {
                string name = Encoding.Unicode.GetString(msg, p + 1, msg[p] * 2);
                p += 1 + msg[p] * 2 + 1;
                byte type = msg[p++];
                object value;
                if (type == 0x26) // INTN
                {
                    int len = msg[p + 1];
                    value = len == 0 ? DBNull.Value : BitConverter.ToInt32(msg, p + 2);
                    p += 2 + len;
                }
                else // NVARCHAR 0xE7 or VARCHAR 0xA7
                {
                    int len = BitConverter.ToUInt16(msg, p + 7);
                    p += 9;
                    value = len == 0xFFFF ? DBNull.Value : (type == 0xE7 ? Encoding.Unicode : Ansi).GetString(msg, p, len);
                    if (len != 0xFFFF) p += len;
                }
                if (sql == null) sql = (string)value;
                else if (name != "") parameters[name] = value;
            }
            return Run(sql, parameters);
        }

        byte[] Run(string sql, Dictionary<string, object> parameters)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            string[] statements = sql.Split(';').Where(s => s.Trim() != "").ToArray();
            lock (db)
            {
                try
                {
                    for (int k = 0; k < statements.Length; k++)
                    {
                        int more = k < statements.Length - 1 ? 0x01 : 0;
                        using SqliteCommand cmd = db.CreateCommand();
                        cmd.CommandText = Rewrite(statements[k]);
                        foreach (KeyValuePair<string, object> parameter in parameters)
                            cmd.Parameters.AddWithValue(parameter.Key, parameter.Value);
                        using SqliteDataReader r = cmd.ExecuteReader();
                        if (r.FieldCount == 0)
                        {
                            string verb = cmd.CommandText.TrimStart().Split(' ')[0].ToLowerInvariant();
                            Done(w, 0x10 | more, verb == "insert" ? 0xC3 : verb == "update" ? 0xC5 : 0xC1, r.RecordsAffected);
                            continue;
                        }
                        // Column types come from SQLite's declared type and the values, not SQL
                        // Server's rules. An integer with no declared type, such as
                        // last_insert_rowid() in place of @@IDENTITY or COUNT(*), is sent as
                        // bigint, where SQL Server sends numeric(38,0) and int. A datetime value
                        // held as text comes back as NVARCHAR text.
                        string[] declared = Enumerable.Range(0, r.FieldCount).Select(i => r.GetDataTypeName(i).ToLowerInvariant()).ToArray();
                        List<object[]> rows = new List<object[]>();
                        while (r.Read())
                        {
                            object[] row = new object[r.FieldCount];
                            r.GetValues(row);
                            rows.Add(row);
                        }
                        // INTN 4 for int columns, INTN 8 for other integers, else NVARCHAR (0).
                        byte[] kinds = Enumerable.Range(0, r.FieldCount).Select(i => (byte)(declared[i] == "int" ? 4
                            : !declared[i].Contains("char") && rows.All(row => row[i] is long || row[i] is DBNull) ? 8 : 0)).ToArray();
                        w.Write((byte)0x81); // COLMETADATA
                        w.Write((ushort)r.FieldCount);
                        for (int i = 0; i < r.FieldCount; i++)
                        {
                            w.Write(0u);
                            w.Write((ushort)1);
                            w.Write(kinds[i] != 0 ? new byte[] { 0x26, kinds[i] } : new byte[] { 0xE7, 0x40, 0x1F });
                            if (kinds[i] == 0) w.Write(Collation);
                            BVarChar(w, r.GetName(i));
                        }
                        foreach (object[] row in rows)
                        {
                            w.Write((byte)0xD1); // ROW
                            for (int i = 0; i < row.Length; i++)
                            {
                                if (row[i] is DBNull) w.Write(kinds[i] != 0 ? new byte[] { 0 } : new byte[] { 0xFF, 0xFF });
                                else if (kinds[i] == 4) { w.Write((byte)4); w.Write(Convert.ToInt32(row[i])); }
                                else if (kinds[i] == 8) { w.Write((byte)8); w.Write(Convert.ToInt64(row[i])); }
                                else
                                {
                                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[i], System.Globalization.CultureInfo.InvariantCulture));
                                    w.Write((ushort)text.Length);
                                    w.Write(text);
                                }
                            }
                        }
                        Done(w, 0x10 | more, 0xC1, rows.Count);
                    }
                }
                catch (Exception e)
                {
                    w.Write((byte)0xAA); // ERROR
                    w.Write((ushort)(4 + 1 + 1 + 2 + 2 * e.Message.Length + 1 + 2 * ServerName.Length + 1 + 4));
                    // Every failure is sent as error 50000, class 16, state 1, with the SQLite
                    // message, where SQL Server sends the error's own number, class and text;
                    // statements of the batch before the failing one stay applied.
                    w.Write(50000);
                    w.Write((byte)1);
                    w.Write((byte)16);
                    w.Write((ushort)e.Message.Length);
                    w.Write(Encoding.Unicode.GetBytes(e.Message));
                    BVarChar(w, ServerName);
                    w.Write((byte)0);
                    w.Write(1);
                    Done(w, 0x02, 0, 0);
                }
            }
            return ms.ToArray();
        }

        // The few T-SQL forms this library sends that SQLite spells otherwise.
        static string Rewrite(string sql)
        {
            sql = Regex.Replace(sql, @"dbo\.", "", RegexOptions.IgnoreCase).Replace("@@IDENTITY", "last_insert_rowid()", StringComparison.OrdinalIgnoreCase);
            return Regex.Replace(sql, @"^\s*select\s+top\s+(\d+)\b(.*)$", "select$2 limit $1", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        }

        static void BVarChar(BinaryWriter w, string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        static void Done(BinaryWriter w, int status, int command, long count)
        {
            w.Write((byte)0xFD);
            w.Write((ushort)status);
            w.Write((ushort)command);
            w.Write(count);
        }
    }
}
