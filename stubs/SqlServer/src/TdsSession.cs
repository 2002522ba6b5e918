// Stand-in for Microsoft SQL Server: the TDS side of one client connection (pre-login, LOGIN7,
// SQL batches, RPC calls, transaction requests and bulk load), as Mono's System.Data.SqlClient
// sends them. The statements go to Engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>Type of a column or parameter as TDS describes it.</summary>
    public class TdsType
    {
        public byte Type;
        public int MaxLen;
        public byte Precision;
        public byte Scale;
        public byte[] Collation;

        public const byte INTN = 0x26, FLTN = 0x6D, BITN = 0x68, DATETIMN = 0x6F, DECIMALN = 0x6A, NUMERICN = 0x6C,
            MONEYN = 0x6E, NVARCHAR = 0xE7, NCHAR = 0xEF, VARCHAR = 0xA7, CHAR = 0xAF, VARBINARY = 0xA5, BINARY = 0xAD,
            NTEXT = 0x63, TEXT = 0x23, IMAGE = 0x22, INT1 = 0x30, INT2 = 0x34, INT4 = 0x38, INT8 = 0x7F, FLT4 = 0x3B,
            FLT8 = 0x3E, BIT = 0x32, DATETIME = 0x3D, DATEN = 0x28, GUID = 0x24, DATETIME2N = 0x2A;

        public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public static TdsType Int(int len) { return new TdsType { Type = INTN, MaxLen = len }; }
        public static TdsType Float(int len) { return new TdsType { Type = FLTN, MaxLen = len }; }
        public static TdsType NVarChar(int chars) { return new TdsType { Type = NVARCHAR, MaxLen = chars * 2, Collation = DefaultCollation }; }
    }

    /// <summary>A parameter of an RPC call, with its TDS type for the output value.</summary>
    public class RpcParam
    {
        public string Name;
        public bool Output;
        public TdsType Type;
        public object Value;
    }

    public class TdsSession
    {
        const int PacketSize = 4096;
        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly string dataDir;
        readonly Dictionary<string, string> logins;
        Engine engine;
        MemoryStream outBuf = new MemoryStream();
        BinaryWriter w;
        byte[] txDescriptor = new byte[8];
        long txCounter;

        public TdsSession(TcpClient client, string dataDir, Dictionary<string, string> logins)
        {
            this.client = client;
            this.stream = client.GetStream();
            this.dataDir = dataDir;
            this.logins = logins;
            w = new BinaryWriter(outBuf, Encoding.Unicode);
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    byte type, status;
                    byte[] msg = ReadMessage(out type, out status);
                    if (msg == null)
                        break;
                    if ((status & 0x08) != 0 && engine != null)
                        engine.Reset();
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: if (!Login(msg)) return; break;
                        case 0x01: SqlBatch(msg); break;
                        case 0x03: Rpc(msg); break;
                        case 0x0E: TransactionRequest(msg); break;
                        case 0x07: BulkLoad(msg); break;
                        // Each request here is answered in full before the next message is read,
                        // so an attention has nothing running to cancel. The stub only sends back
                        // the DONE with attention bit 0x20, which SQL Server sends after it stops
                        // a running batch.
                        case 0x06: WriteDone(0xFD, 0x20, 0, 0); Send(); break;
                        default: throw new InvalidDataException("unhandled TDS packet type " + type);
                    }
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is ObjectDisposedException))
                    Console.Error.WriteLine("session: " + e);
            }
            finally
            {
                if (engine != null)
                    engine.Dispose();
                client.Close();
            }
        }

        static readonly bool tracing = Environment.GetEnvironmentVariable("SQLSERVER_TRACE") == "1";

        static void Trace(string line)
        {
            if (tracing)
                Console.WriteLine(line);
        }

        #region packets
        byte[] ReadMessage(out byte type, out byte status)
        {
            MemoryStream msg = new MemoryStream();
            byte[] header = new byte[8];
            type = 0; status = 0;
            while (true)
            {
                if (!ReadExactly(header, 8))
                    return null;
                type = header[0];
                status = header[1];
                int len = (header[2] << 8) | header[3];
                byte[] body = new byte[len - 8];
                if (!ReadExactly(body, body.Length))
                    return null;
                msg.Write(body, 0, body.Length);
                if ((status & 0x01) != 0)
                    return msg.ToArray();
            }
        }

        bool ReadExactly(byte[] buf, int count)
        {
            int off = 0;
            while (off < count)
            {
                int n = stream.Read(buf, off, count - off);
                if (n <= 0)
                    return false;
                off += n;
            }
            return true;
        }

        void Send()
        {
            byte[] data = outBuf.ToArray();
            outBuf.SetLength(0);
            int off = 0;
            byte packetId = 1;
            do
            {
                int chunk = Math.Min(PacketSize - 8, data.Length - off);
                bool last = off + chunk >= data.Length;
                byte[] packet = new byte[chunk + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((chunk + 8) >> 8);
                packet[3] = (byte)((chunk + 8) & 0xFF);
                // Bytes 4 and 5 hold the SPID, which SQL Server fills with the session id, and
                // byte 7 is the window; in this stub all three stay zero.
                packet[6] = packetId++;
                Buffer.BlockCopy(data, off, packet, 8, chunk);
                stream.Write(packet, 0, packet.Length);
                off += chunk;
            } while (off < data.Length);
            stream.Flush();
        }
        #endregion

        #region login
        void PreLogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT (ok), MARS (off), terminator.
            byte[] payload = { 0, 0, 0x15, 0, 6, 1, 0, 0x1B, 0, 1, 2, 0, 0x1C, 0, 1, 4, 0, 0x1D, 0, 1, 0xFF,
                11, 0, 0x0B, 0xB8, 0, 0, 2, 0, 0 };
            w.Write(payload);
            Send();
        }

        bool Login(byte[] msg)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(msg));
            Func<int, string> field = pos =>
            {
                int off = BitConverter.ToUInt16(msg, pos);
                int len = BitConverter.ToUInt16(msg, pos + 2);
                return Encoding.Unicode.GetString(msg, off, len * 2);
            };
            string user = field(40);
            int pwOff = BitConverter.ToUInt16(msg, 44), pwLen = BitConverter.ToUInt16(msg, 46);
            byte[] pw = new byte[pwLen * 2];
            for (int i = 0; i < pw.Length; i++)
            {
                int b = msg[pwOff + i] ^ 0xA5;
                pw[i] = (byte)(((b << 4) & 0xF0) | ((b >> 4) & 0x0F));
            }
            string password = Encoding.Unicode.GetString(pw);
            string database = field(68);
            // An empty database name falls back to master here, while SQL Server would use the
            // default database set for the login.
            if (database == "")
                database = "master";

            string expected;
            if (logins.Count > 0 && (!logins.TryGetValue(user, out expected) || expected != password))
            {
                WriteError(18456, 14, "Login failed for user '" + user + "'.");
                WriteDone(0xFD, 0x02, 0, 0);
                Send();
                return false;
            }
            engine = new Engine(dataDir, database);

            WriteEnvChange(1, database, "master");
            w.Write((byte)0xE3); w.Write((ushort)(3 + 5)); w.Write((byte)7); w.Write((byte)5); w.Write(TdsType.DefaultCollation); w.Write((byte)0);
            WriteEnvChange(2, "us_english", "");
            // Every packet is 4096 bytes in this stub, because the packet size the client asks for
            // in LOGIN7 is never read; SQL Server grants the requested size and reports that here.
            WriteEnvChange(4, PacketSize.ToString(), "4096");
            // LOGINACK: SQL_TSQL, TDS 7.4, server name and version 11.0.3000.
            string prog = "Microsoft SQL Server";
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + prog.Length * 2 + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0, 0, 4 });
            WriteBVarChar(prog);
            w.Write(new byte[] { 11, 0, 0x0B, 0xB8 });
            WriteDone(0xFD, 0, 0, 0);
            Send();
            return true;
        }
        #endregion

        #region requests
        static int SkipAllHeaders(byte[] msg)
        {
            return (int)BitConverter.ToUInt32(msg, 0);
        }

        void SqlBatch(byte[] msg)
        {
            int start = SkipAllHeaders(msg);
            string sql = Encoding.Unicode.GetString(msg, start, msg.Length - start);
            Trace("batch: " + sql);
            List<Outcome> outcomes = new List<Outcome>();
            SqlError error = null;
            try
            {
                engine.ExecuteBatch(sql, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), outcomes);
            }
            catch (SqlError e) { error = e; }
            catch (Exception e) { error = new SqlError(50000, e.Message); }
            WriteOutcomes(outcomes, 0xFD, true);
            if (error != null)
            {
                WriteError(error.Number, error.Class, error.Message);
                WriteDone(0xFD, 0x02, 0, 0);
            }
            else
            {
                WriteDone(0xFD, 0, 0, 0);
            }
            Send();
        }

        void Rpc(byte[] msg)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(msg));
            r.BaseStream.Position = SkipAllHeaders(msg);
            int nameLen = r.ReadUInt16();
            string procName;
            int procId = 0;
            if (nameLen == 0xFFFF)
            {
                procId = r.ReadUInt16();
                procName = null;
            }
            else
            {
                procName = Encoding.Unicode.GetString(r.ReadBytes(nameLen * 2));
            }
            r.ReadUInt16(); // option flags
            List<RpcParam> ps = new List<RpcParam>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                byte b = r.ReadByte();
                if (b == 0x80 || b == 0xFF || b == 0xFE)
                    break;
                RpcParam p = new RpcParam();
                p.Name = Encoding.Unicode.GetString(r.ReadBytes(b * 2));
                byte flags = r.ReadByte();
                p.Output = (flags & 0x01) != 0;
                p.Type = ReadTypeInfo(r);
                p.Value = ReadValue(r, p.Type);
                ps.Add(p);
            }

            Trace("rpc: " + (procName ?? "#" + procId) + " " + string.Join(", ", ps.ConvertAll(p => p.Name + "=" + p.Value)));
            List<Outcome> outcomes = new List<Outcome>();
            SqlError error = null;
            try
            {
                if ((procName == null && procId == 10) || (procName != null && procName.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase)))
                {
                    // sp_executesql: statement, declarations, then the named values.
                    Dictionary<string, object> vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    // Unlike SQL Server, the stub does not parse the declarations parameter at
                    // index 1 or check it against the values. Every parameter from index 2 on
                    // becomes a variable, and after the batch each one, output or not, takes the
                    // variable's value back.
                    for (int i = 2; i < ps.Count; i++)
                        vars[ps[i].Name.Trim()] = ps[i].Value;
                    engine.ExecuteBatch(Convert.ToString(ps[0].Value), vars, outcomes);
                    for (int i = 2; i < ps.Count; i++)
                        ps[i].Value = vars[ps[i].Name.Trim()];
                }
                else if (procName != null)
                {
                    engine.CallProcedure(procName, ps, outcomes);
                }
                else
                {
                    // Only procedure id 10 (sp_executesql) is known here. SQL Server also accepts
                    // the other TDS procedure ids, such as sp_prepare or sp_cursoropen, which fail
                    // here with error 2812.
                    throw new SqlError(2812, "Could not find stored procedure with id " + procId + ".");
                }
            }
            catch (SqlError e) { error = e; }
            catch (Exception e) { error = new SqlError(50000, e.Message); }
            WriteOutcomes(outcomes, 0xFF, true);
            if (error != null)
            {
                WriteError(error.Number, error.Class, error.Message);
                WriteDone(0xFE, 0x02, 0, 0);
            }
            else
            {
                // The return status is always 0 here, not the value the procedure returned as in
                // SQL Server.
                w.Write((byte)0x79); w.Write(0);
                ushort ordinal = 0;
                foreach (RpcParam p in ps)
                {
                    if (p.Output)
                        WriteReturnValue(ordinal, p);
                    ordinal++;
                }
                WriteDone(0xFE, 0, 0, 0);
            }
            Send();
        }

        void TransactionRequest(byte[] msg)
        {
            int pos = SkipAllHeaders(msg);
            // Only the request type is read; SQL Server also acts on the isolation level and name
            // after a begin and on the name and begin-new flag after a commit or rollback, which
            // are ignored here. A save point (type 9) is refused by the default case below.
            int request = BitConverter.ToUInt16(msg, pos);
            try
            {
                switch (request)
                {
                    case 5: // begin
                        engine.Begin();
                        // The descriptor is just a per-session counter in 8 bytes of the machine's
                        // byte order; SQL Server issues descriptors of its own.
                        txDescriptor = BitConverter.GetBytes(++txCounter);
                        w.Write((byte)0xE3); w.Write((ushort)(1 + 1 + 8 + 1)); w.Write((byte)8);
                        w.Write((byte)8); w.Write(txDescriptor); w.Write((byte)0);
                        break;
                    case 7: // commit
                        engine.Commit();
                        w.Write((byte)0xE3); w.Write((ushort)(1 + 1 + 1 + 8)); w.Write((byte)9);
                        w.Write((byte)0); w.Write((byte)8); w.Write(txDescriptor);
                        break;
                    case 8: // rollback
                        engine.Rollback();
                        w.Write((byte)0xE3); w.Write((ushort)(1 + 1 + 1 + 8)); w.Write((byte)10);
                        w.Write((byte)0); w.Write((byte)8); w.Write(txDescriptor);
                        break;
                    default:
                        throw new SqlError(50000, "transaction request " + request + " is not supported");
                }
                WriteDone(0xFD, 0, 0, 0);
            }
            catch (SqlError e)
            {
                WriteError(e.Number, e.Class, e.Message);
                WriteDone(0xFD, 0x02, 0, 0);
            }
            Send();
        }

        void BulkLoad(byte[] msg)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(msg));
            List<string> names = new List<string>();
            List<TdsType> types = new List<TdsType>();
            List<object[]> rows = new List<object[]>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                byte token = r.ReadByte();
                if (token == 0x81)
                {
                    int count = r.ReadUInt16();
                    for (int i = 0; i < count; i++)
                    {
                        r.ReadUInt32(); r.ReadUInt16();
                        TdsType t = ReadTypeInfo(r);
                        if (t.Type == TdsType.NTEXT || t.Type == TdsType.TEXT || t.Type == TdsType.IMAGE)
                        {
                            int parts = r.ReadByte();
                            for (int k = 0; k < parts; k++)
                                r.ReadBytes(r.ReadUInt16() * 2);
                        }
                        types.Add(t);
                        names.Add(Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)));
                    }
                }
                else if (token == 0xD1)
                {
                    object[] row = new object[types.Count];
                    for (int i = 0; i < types.Count; i++)
                        row[i] = ReadValue(r, types[i]);
                    rows.Add(row);
                }
                else
                {
                    break; // DONE
                }
            }
            try
            {
                int n = engine.BulkInsert(names, rows);
                WriteDone(0xFD, 0x10, 0xF0, n);
            }
            catch (SqlError e)
            {
                WriteError(e.Number, e.Class, e.Message);
                WriteDone(0xFD, 0x02, 0, 0);
            }
            catch (Exception e)
            {
                WriteError(50000, 16, e.Message);
                WriteDone(0xFD, 0x02, 0, 0);
            }
            Send();
        }
        #endregion

        #region types and values
        static TdsType ReadTypeInfo(BinaryReader r)
        {
            TdsType t = new TdsType { Type = r.ReadByte() };
            switch (t.Type)
            {
                case TdsType.INTN: case TdsType.FLTN: case TdsType.BITN: case TdsType.DATETIMN: case TdsType.MONEYN: case TdsType.GUID:
                    t.MaxLen = r.ReadByte(); break;
                case TdsType.DECIMALN: case TdsType.NUMERICN:
                    t.MaxLen = r.ReadByte(); t.Precision = r.ReadByte(); t.Scale = r.ReadByte(); break;
                case TdsType.NVARCHAR: case TdsType.NCHAR: case TdsType.VARCHAR: case TdsType.CHAR:
                    t.MaxLen = r.ReadUInt16(); t.Collation = r.ReadBytes(5); break;
                case TdsType.VARBINARY: case TdsType.BINARY:
                    t.MaxLen = r.ReadUInt16(); break;
                case TdsType.NTEXT: case TdsType.TEXT:
                    t.MaxLen = r.ReadInt32(); t.Collation = r.ReadBytes(5); break;
                case TdsType.IMAGE:
                    t.MaxLen = r.ReadInt32(); break;
                case TdsType.DATEN: break;
                case TdsType.DATETIME2N: t.Scale = r.ReadByte(); break;
                case TdsType.INT1: t.MaxLen = 1; break;
                case TdsType.INT2: t.MaxLen = 2; break;
                case TdsType.INT4: t.MaxLen = 4; break;
                case TdsType.INT8: t.MaxLen = 8; break;
                case TdsType.FLT4: t.MaxLen = 4; break;
                case TdsType.FLT8: t.MaxLen = 8; break;
                case TdsType.BIT: t.MaxLen = 1; break;
                case TdsType.DATETIME: t.MaxLen = 8; break;
                // Types outside this list, such as time, datetimeoffset, xml or sql_variant, throw
                // here; the exception ends the session, where SQL Server would accept them.
                default: throw new InvalidDataException("unhandled TDS type 0x" + t.Type.ToString("X2"));
            }
            return t;
        }

        static object ReadValue(BinaryReader r, TdsType t)
        {
            int len;
            switch (t.Type)
            {
                case TdsType.INT1: case TdsType.INT2: case TdsType.INT4: case TdsType.INT8: case TdsType.FLT4: case TdsType.FLT8:
                case TdsType.BIT: case TdsType.DATETIME:
                    return ReadFixed(r, t.Type, t.MaxLen);
                case TdsType.INTN: case TdsType.FLTN: case TdsType.BITN: case TdsType.DATETIMN: case TdsType.MONEYN:
                    len = r.ReadByte();
                    if (len == 0) return null;
                    byte ft = t.Type == TdsType.INTN ? (len == 1 ? TdsType.INT1 : len == 2 ? TdsType.INT2 : len == 4 ? TdsType.INT4 : TdsType.INT8)
                        : t.Type == TdsType.FLTN ? (len == 4 ? TdsType.FLT4 : TdsType.FLT8)
                        : t.Type == TdsType.BITN ? TdsType.BIT : t.Type;
                    return ReadFixed(r, ft, len);
                case TdsType.GUID:
                    len = r.ReadByte();
                    return len == 0 ? null : (object)new Guid(r.ReadBytes(len)).ToString();
                case TdsType.DECIMALN: case TdsType.NUMERICN:
                    {
                        len = r.ReadByte();
                        if (len == 0) return null;
                        bool positive = r.ReadByte() == 1;
                        byte[] mag = r.ReadBytes(len - 1);
                        decimal v = 0, mul = 1;
                        foreach (byte b in mag) { v += b * mul; mul *= 256; }
                        for (int i = 0; i < t.Scale; i++) v /= 10;
                        return positive ? v : -v;
                    }
                case TdsType.DATEN:
                    {
                        len = r.ReadByte();
                        if (len == 0) return null;
                        byte[] d = r.ReadBytes(3);
                        return new DateTime(1, 1, 1).AddDays(d[0] | (d[1] << 8) | (d[2] << 16));
                    }
                case TdsType.NVARCHAR: case TdsType.NCHAR: case TdsType.VARCHAR: case TdsType.CHAR: case TdsType.VARBINARY: case TdsType.BINARY:
                    {
                        byte[] data;
                        if (t.MaxLen == 0xFFFF)
                        {
                            ulong total = r.ReadUInt64();
                            if (total == ulong.MaxValue) return null;
                            MemoryStream ms = new MemoryStream();
                            int chunk;
                            while ((chunk = r.ReadInt32()) != 0)
                                ms.Write(r.ReadBytes(chunk), 0, chunk);
                            data = ms.ToArray();
                        }
                        else
                        {
                            len = r.ReadUInt16();
                            if (len == 0xFFFF) return null;
                            data = r.ReadBytes(len);
                        }
                        return DecodeBytes(t, data);
                    }
                case TdsType.NTEXT: case TdsType.TEXT: case TdsType.IMAGE:
                    {
                        // RPC form: a 4-byte length, 0xFFFFFFFF for NULL.
                        len = r.ReadInt32();
                        if (len == -1) return null;
                        return DecodeBytes(t, r.ReadBytes(len));
                    }
                default:
                    throw new InvalidDataException("unhandled TDS value type 0x" + t.Type.ToString("X2"));
            }
        }

        static object DecodeBytes(TdsType t, byte[] data)
        {
            if (t.Type == TdsType.NVARCHAR || t.Type == TdsType.NCHAR || t.Type == TdsType.NTEXT)
                return Encoding.Unicode.GetString(data);
            // varchar, char and text bytes are decoded as ISO-8859-1 (code page 28591) whatever
            // collation the client sent, while SQL Server uses the code page of that collation.
            if (t.Type == TdsType.VARCHAR || t.Type == TdsType.CHAR || t.Type == TdsType.TEXT)
                return Encoding.GetEncoding(28591).GetString(data);
            return data;
        }

        static object ReadFixed(BinaryReader r, byte type, int len)
        {
            switch (type)
            {
                case TdsType.INT1: return r.ReadByte();
                case TdsType.INT2: return r.ReadInt16();
                case TdsType.INT4: return r.ReadInt32();
                case TdsType.INT8: return r.ReadInt64();
                case TdsType.FLT4: return r.ReadSingle();
                case TdsType.FLT8: return r.ReadDouble();
                case TdsType.BIT: return r.ReadByte() != 0;
                case TdsType.MONEYN:
                    if (len == 4) return r.ReadInt32() / 10000m;
                    long hi = r.ReadInt32(); uint lo = r.ReadUInt32();
                    return ((hi << 32) | lo) / 10000m;
                case TdsType.DATETIME: case TdsType.DATETIMN:
                    if (len == 4)
                    {
                        int days = r.ReadUInt16(), minutes = r.ReadUInt16();
                        return new DateTime(1900, 1, 1).AddDays(days).AddMinutes(minutes);
                    }
                    int d = r.ReadInt32(); uint ticks = r.ReadUInt32();
                    return new DateTime(1900, 1, 1).AddDays(d).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
            }
            throw new InvalidDataException("unhandled fixed type");
        }

        void WriteTypeInfo(TdsType t)
        {
            w.Write(t.Type);
            switch (t.Type)
            {
                case TdsType.INTN: case TdsType.FLTN: case TdsType.BITN: case TdsType.DATETIMN: case TdsType.MONEYN: case TdsType.GUID:
                    w.Write((byte)t.MaxLen); break;
                case TdsType.DECIMALN: case TdsType.NUMERICN:
                    w.Write((byte)t.MaxLen); w.Write(t.Precision); w.Write(t.Scale); break;
                case TdsType.NVARCHAR: case TdsType.NCHAR: case TdsType.VARCHAR: case TdsType.CHAR:
                    w.Write((ushort)t.MaxLen); w.Write(t.Collation ?? TdsType.DefaultCollation); break;
                case TdsType.VARBINARY: case TdsType.BINARY:
                    w.Write((ushort)t.MaxLen); break;
                default: throw new InvalidDataException("cannot describe type 0x" + t.Type.ToString("X2"));
            }
        }

        void WriteValue(TdsType t, object v)
        {
            if (v is DBNull) v = null;
            switch (t.Type)
            {
                case TdsType.INTN:
                    if (v == null) { w.Write((byte)0); return; }
                    w.Write((byte)t.MaxLen);
                    long l = Convert.ToInt64(v);
                    if (t.MaxLen == 1) w.Write((byte)l);
                    else if (t.MaxLen == 2) w.Write((short)l);
                    else if (t.MaxLen == 4) w.Write((int)l);
                    else w.Write(l);
                    return;
                case TdsType.FLTN:
                    if (v == null) { w.Write((byte)0); return; }
                    w.Write((byte)t.MaxLen);
                    if (t.MaxLen == 4) w.Write(Convert.ToSingle(v)); else w.Write(Convert.ToDouble(v));
                    return;
                case TdsType.BITN:
                    if (v == null) { w.Write((byte)0); return; }
                    w.Write((byte)1); w.Write((byte)(Convert.ToBoolean(v is string ? (object)((string)v != "0" && (string)v != "") : v) ? 1 : 0));
                    return;
                case TdsType.DATETIMN:
                    {
                        if (v == null) { w.Write((byte)0); return; }
                        DateTime dt = v is DateTime ? (DateTime)v : DateTime.Parse(Convert.ToString(v), System.Globalization.CultureInfo.InvariantCulture);
                        TimeSpan span = dt - new DateTime(1900, 1, 1);
                        w.Write((byte)8); w.Write((int)Math.Floor(span.TotalDays));
                        w.Write((uint)Math.Round((dt - dt.Date).TotalMilliseconds * 0.3));
                        return;
                    }
                case TdsType.DECIMALN: case TdsType.NUMERICN:
                    {
                        if (v == null) { w.Write((byte)0); return; }
                        decimal d = Convert.ToDecimal(v);
                        for (int i = 0; i < t.Scale; i++) d *= 10;
                        d = Math.Round(d);
                        w.Write((byte)17); w.Write((byte)(d >= 0 ? 1 : 0));
                        int[] bits = decimal.GetBits(Math.Abs(d));
                        w.Write(bits[0]); w.Write(bits[1]); w.Write(bits[2]); w.Write(0);
                        return;
                    }
                case TdsType.NVARCHAR: case TdsType.NCHAR: case TdsType.VARCHAR: case TdsType.CHAR:
                    {
                        if (v == null) { w.Write((ushort)0xFFFF); return; }
                        string s = v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff") : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
                        byte[] data = (t.Type == TdsType.NVARCHAR || t.Type == TdsType.NCHAR) ? Encoding.Unicode.GetBytes(s) : Encoding.GetEncoding(28591).GetBytes(s);
                        w.Write((ushort)data.Length); w.Write(data);
                        return;
                    }
                case TdsType.VARBINARY: case TdsType.BINARY:
                    {
                        if (v == null) { w.Write((ushort)0xFFFF); return; }
                        byte[] data = v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v));
                        w.Write((ushort)data.Length); w.Write(data);
                        return;
                    }
            }
            throw new InvalidDataException("cannot write type 0x" + t.Type.ToString("X2"));
        }

        void WriteReturnValue(ushort ordinal, RpcParam p)
        {
            TdsType t = p.Type;
            // Output values go back in the nullable form of the type the client sent.
            switch (t.Type)
            {
                case TdsType.INT1: case TdsType.INT2: case TdsType.INT4: case TdsType.INT8: t = TdsType.Int(t.MaxLen); break;
                case TdsType.FLT4: case TdsType.FLT8: t = TdsType.Float(t.MaxLen); break;
                case TdsType.BIT: t = new TdsType { Type = TdsType.BITN, MaxLen = 1 }; break;
                case TdsType.DATETIME: t = new TdsType { Type = TdsType.DATETIMN, MaxLen = 8 }; break;
                case TdsType.NTEXT: case TdsType.TEXT: t = TdsType.NVarChar(4000); break;
            }
            // SQL Server returns a max-length output parameter as a (max) type in chunks. This
            // stub declares it with length 8000 and writes the value inline with a 2-byte length,
            // and ntext or text output comes back as nvarchar(4000).
            if (t.MaxLen == 0xFFFF)
                t = new TdsType { Type = t.Type, MaxLen = 8000, Collation = t.Collation };
            w.Write((byte)0xAC);
            w.Write(ordinal);
            string name = p.Name.StartsWith("@") ? p.Name : "@" + p.Name;
            WriteBVarChar(name);
            w.Write((byte)0x01);
            w.Write((uint)0);
            w.Write((ushort)0x0001);
            WriteTypeInfo(t);
            WriteValue(t, p.Value);
        }
        #endregion

        #region tokens
        void WriteOutcomes(List<Outcome> outcomes, byte doneToken, bool more)
        {
            foreach (Outcome o in outcomes)
            {
                if (o.Result != null)
                {
                    ResultSet rs = o.Result;
                    w.Write((byte)0x81);
                    w.Write((ushort)rs.Columns.Count);
                    foreach (Column c in rs.Columns)
                    {
                        w.Write((uint)0);
                        w.Write((ushort)(0x0001 | 0x0008 | (c.Identity ? 0x0010 : 0)));
                        WriteTypeInfo(c.Type);
                        WriteBVarChar(c.Name);
                    }
                    foreach (object[] row in rs.Rows)
                    {
                        w.Write((byte)0xD1);
                        for (int i = 0; i < row.Length; i++)
                            WriteValue(rs.Columns[i].Type, row[i]);
                    }
                    WriteDone(doneToken, (ushort)(0x01 | 0x10), 0xC1, rs.Rows.Count);
                }
                else if (o.Count >= 0)
                {
                    WriteDone(doneToken, (ushort)(0x01 | 0x10), o.CurCmd, o.Count);
                }
                else
                {
                    WriteDone(doneToken, 0x01, o.CurCmd, 0);
                }
            }
        }

        void WriteDone(byte token, ushort status, ushort curCmd, long count)
        {
            if (engine != null && engine.InTransaction && token != 0xFE)
                status |= 0x04;
            w.Write(token); w.Write(status); w.Write(curCmd); w.Write(count);
        }

        void WriteError(int number, byte cls, string message)
        {
            string server = "localhost";
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            w.Write(number);
            w.Write((byte)1);
            w.Write(cls);
            w.Write((ushort)message.Length); w.Write(Encoding.Unicode.GetBytes(message));
            WriteBVarChar(server);
            WriteBVarChar("");
            w.Write(1);
        }

        void WriteEnvChange(byte type, string newValue, string oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2));
            w.Write(type);
            WriteBVarChar(newValue);
            WriteBVarChar(oldValue);
        }

        void WriteBVarChar(string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }
        #endregion
    }
}
