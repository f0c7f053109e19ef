// Stand-in for SQL Server: the TDS 7.x protocol side (pre-login, login, SSPI, batches, RPC, transactions, attention).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Speaks the server side of TDS over one TCP stream: a reader thread gathers packets into
    /// messages, then the connection answers pre-login and login and runs batches, RPC calls and
    /// transaction requests one at a time, writing token streams back in packets.
    /// </summary>
    public static class Tds
    {
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS
        public const byte DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
        public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5, CmdOther = 0x00;
    }

    /// <summary>A result column.</summary>
    public sealed class Column
    {
        public string Name; public SqlType Type; public bool Plp;
        public Column(string name, SqlType type) { Name = name ?? ""; Type = type; }
    }

    /// <summary>Builds the server's token stream and sends it in packets.</summary>
    public sealed class TokenWriter
    {
        readonly Stream _net;
        readonly MemoryStream _buf = new MemoryStream();
        readonly BinaryWriter _w;
        public int PacketSize = 4096;
        public string ServerName = "";

        public TokenWriter(Stream net) { _net = net; _w = new BinaryWriter(_buf, Encoding.Unicode); }

        void BVarChar(BinaryWriter w, string s) { s ??= ""; w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
        void USVarChar(BinaryWriter w, string s) { s ??= ""; w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

        /// <summary>Writes a token with a USHORT length prefix built by fill.</summary>
        void Sized(byte token, Action<BinaryWriter> fill)
        {
            var ms = new MemoryStream(); var w = new BinaryWriter(ms);
            fill(w);
            _w.Write(token); _w.Write((ushort)ms.Length); _w.Write(ms.ToArray());
        }

        public void LoginAck(string progName)
        {
            // The TDS version and program version bytes here are fixed whatever the client asked
            // for in its login, while SQL Server answers with the version it negotiated.
            Sized(0xAD, w => { w.Write((byte)1); w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); BVarChar(w, progName); w.Write(new byte[] { 10, 0, 0x09, 0xE3 }); });
        }

        public void EnvChange(byte type, string newValue, string oldValue)
            => Sized(0xE3, w => { w.Write(type); BVarChar(w, newValue); BVarChar(w, oldValue); });

        public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
            => Sized(0xE3, w => { w.Write(type); w.Write((byte)newValue.Length); w.Write(newValue); w.Write((byte)oldValue.Length); w.Write(oldValue); });

        public void Message(bool error, int number, byte cls, byte state, string text, string proc, int line)
            => Sized(error ? (byte)0xAA : (byte)0xAB, w => { w.Write(number); w.Write(state); w.Write(cls); USVarChar(w, text); BVarChar(w, ServerName); BVarChar(w, proc); w.Write(line); });

        public void Sspi(byte[] token) { _w.Write((byte)0xED); _w.Write((ushort)token.Length); _w.Write(token); }

        public void ColMetadata(IList<Column> cols)
        {
            _w.Write((byte)0x81); _w.Write((ushort)cols.Count);
            foreach (var c in cols)
            {
                // Every column is sent as nullable with user type zero, whereas SQL Server reports
                // each column's real nullability and other flags.
                _w.Write(0); _w.Write((ushort)0x09); // user type; flags: nullable, read/write unknown
                c.Type.WriteTypeInfo(_w, c.Plp);
                BVarChar(_w, c.Name.Length > 128 ? c.Name.Substring(0, 128) : c.Name);
            }
        }

        public void Row(IList<Column> cols, object[] values)
        {
            _w.Write((byte)0xD1);
            for (int i = 0; i < cols.Count; i++) cols[i].Type.WriteValue(_w, values[i], cols[i].Plp);
            if (_buf.Length > 65536) Flush(false);
        }

        public void ReturnStatus(int value) { _w.Write((byte)0x79); _w.Write(value); }

        /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
        public void Done(byte token, ushort status, ushort curCmd, long count)
        {
            _w.Write(token); _w.Write(status); _w.Write(curCmd); _w.Write(count);
        }

        public bool HasData => _buf.Length > 0;

        /// <summary>Sends the buffered tokens; the last packet of a message carries EOM.</summary>
        public void Flush(bool endOfMessage = true)
        {
            _w.Flush();
            byte[] data = _buf.ToArray();
            _buf.SetLength(0);
            int max = PacketSize - 8, off = 0;
            do
            {
                int n = Math.Min(max, data.Length - off);
                bool last = off + n >= data.Length;
                // Every packet header carries SPID 0 and packet id 1, whereas SQL Server puts the
                // session's SPID in the header.
                var hdr = new byte[] { 0x04, (byte)(last && endOfMessage ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0 };
                lock (_net) { _net.Write(hdr, 0, 8); _net.Write(data, off, n); }
                off += n;
            } while (off < data.Length);
            if (endOfMessage) _net.Flush();
        }

        public void SendRaw(byte type, byte[] payload)
        {
            var hdr = new byte[] { type, 1, (byte)((payload.Length + 8) >> 8), (byte)(payload.Length + 8), 0, 0, 1, 0 };
            lock (_net) { _net.Write(hdr, 0, 8); _net.Write(payload, 0, payload.Length); _net.Flush(); }
        }
    }

    /// <summary>One client connection.</summary>
    public sealed class TdsConnection
    {
        readonly Server _server;
        readonly TcpClient _client;
        readonly NetworkStream _net;
        readonly BlockingCollection<(byte type, byte status, byte[] data)> _inbox = new();
        TokenWriter _out;
        Session _session;
        int _attentionsAcked;

        public TdsConnection(Server server, TcpClient client) { _server = server; _client = client; _net = client.GetStream(); }

        public void Run()
        {
            _out = new TokenWriter(_net) { ServerName = _server.Name };
            var reader = new Thread(ReadLoop) { IsBackground = true };
            reader.Start();
            try
            {
                if (!Handshake()) return;
                foreach (var msg in _inbox.GetConsumingEnumerable())
                {
                    if (msg.type == 6)
                    {
                        if (_attentionsAcked > 0) { _attentionsAcked--; _session.CancelRequested = false; continue; }
                        _session.CancelRequested = false;
                        _out.Done(0xFD, Tds.DoneAttn, 0, 0); _out.Flush();
                        continue;
                    }
                    if ((msg.status & 0x08) != 0 || (msg.status & 0x10) != 0) _session.Reset();
                    Handle(msg.type, msg.data);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is ObjectDisposedException) { }
            catch (Exception ex) { Console.Error.WriteLine("connection error: " + ex); }
            finally { _session?.Dispose(); try { _client.Close(); } catch { } _server.Sessions.TryRemove(this, out _); }
        }

        void ReadLoop()
        {
            try
            {
                var hdr = new byte[8];
                var msg = new MemoryStream();
                while (true)
                {
                    ReadExact(hdr, 8);
                    int len = hdr[2] << 8 | hdr[3];
                    var body = new byte[len - 8];
                    ReadExact(body, body.Length);
                    if (hdr[0] == 6) { if (_session != null) _session.CancelRequested = true; _inbox.Add((6, hdr[1], body)); continue; }
                    if (msg.Length == 0) _firstStatus = hdr[1];
                    msg.Write(body);
                    if ((hdr[1] & 1) != 0) { _inbox.Add((hdr[0], _firstStatus, msg.ToArray())); msg.SetLength(0); }
                }
            }
            catch { }
            finally { _inbox.CompleteAdding(); }
        }
        byte _firstStatus;

        void ReadExact(byte[] b, int n)
        {
            for (int off = 0; off < n;)
            {
                int k = _net.Read(b, off, n - off);
                if (k <= 0) throw new IOException("closed");
                off += k;
            }
        }

        (byte type, byte status, byte[] data) Next()
        {
            if (!_inbox.TryTake(out var m, Timeout.Infinite)) throw new IOException("closed");
            return m;
        }

        bool Handshake()
        {
            var m = Next();
            if (m.type == 0x12)
            {
                // PRELOGIN answer: version, encryption not supported, instance ok, thread id, no MARS
                var opts = new (byte tok, byte[] val)[] { (0, new byte[] { 10, 0, 0x09, 0xE3, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, new byte[0]), (4, new byte[] { 0 }) };
                var ms = new MemoryStream();
                int off = opts.Length * 5 + 1;
                foreach (var o in opts) { ms.WriteByte(o.tok); ms.WriteByte((byte)(off >> 8)); ms.WriteByte((byte)off); ms.WriteByte(0); ms.WriteByte((byte)o.val.Length); off += o.val.Length; }
                ms.WriteByte(0xFF);
                foreach (var o in opts) ms.Write(o.val);
                _out.SendRaw(0x04, ms.ToArray());
                m = Next();
            }
            if (m.type != 0x10) return false;
            return Login(m.data);
        }

        bool Login(byte[] d)
        {
            var r = new BinaryReader(new MemoryStream(d));
            int packetSize = BitConverter.ToInt32(d, 8);
            byte flags2 = d[25];
            string Str(int pos) { int o = BitConverter.ToUInt16(d, pos), n = BitConverter.ToUInt16(d, pos + 2); return Encoding.Unicode.GetString(d, o, n * 2); }
            string host = Str(36), user = Str(40), app = Str(48), database = Str(68);
            int po = BitConverter.ToUInt16(d, 44), pn = BitConverter.ToUInt16(d, 46);
            var pw = new byte[pn * 2];
            for (int i = 0; i < pw.Length; i++) { byte b = (byte)(d[po + i] ^ 0xA5); pw[i] = (byte)((b << 4 | b >> 4) & 0xFF); }
            string password = Encoding.Unicode.GetString(pw);
            int so = BitConverter.ToUInt16(d, 78), sn = BitConverter.ToUInt16(d, 80);
            if (sn == 0xFFFF && d.Length >= 94) sn = BitConverter.ToInt32(d, 90);
            _out.PacketSize = packetSize is >= 512 and <= 32767 ? packetSize : 4096;

            string login;
            if ((flags2 & 0x80) != 0)
            {
                // Integrated login is handled only as NTLM against the server's own user list,
                // whereas SQL Server takes Windows authentication through SSPI, including
                // Kerberos.
                var ntlm = new NtlmAcceptor(_server.NtlmUsers);
                byte[] token = new byte[sn];
                Array.Copy(d, so, token, 0, sn);
                while (true)
                {
                    byte[] reply;
                    try { reply = ntlm.Step(token); }
                    catch (SqlError e) { return LoginFailed(e.Message, e.Number); }
                    if (ntlm.Complete) break;
                    _out.Sspi(reply); _out.Flush();
                    var m = Next();
                    if (m.type != 0x11) return false;
                    token = m.data;
                }
                login = ntlm.UserName;
            }
            else
            {
                if (!_server.CheckSqlLogin(user, password)) return LoginFailed($"Login failed for user '{user}'.", 18456);
                login = user;
            }
            _session = new Session(_server, _out, login, host, app);
            _server.Sessions[this] = _session;
            string db = string.IsNullOrEmpty(database) ? "master" : database;
            if (!_server.DatabaseExists(db)) return LoginFailed($"Cannot open database \"{db}\" requested by the login. The login failed.", 4060);
            _session.SetDatabase(db, false);
            _out.EnvChange(1, _session.Database, "master");
            _out.EnvChangeBytes(7, Tds.Collation, new byte[0]);
            _out.EnvChange(2, "us_english", "");
            _out.Message(false, 5701, 0, 2, $"Changed database context to '{_session.Database}'.", "", 1);
            _out.LoginAck("Microsoft SQL Server");
            _out.EnvChange(4, _out.PacketSize.ToString(), "4096");
            _out.Done(0xFD, 0, 0, 0);
            _out.Flush();
            return true;
        }

        bool LoginFailed(string text, int number)
        {
            _out.Message(true, number, 14, 1, text, "", 1);
            _out.Done(0xFD, Tds.DoneError, 0, 0);
            _out.Flush();
            return false;
        }

        static int SkipHeaders(byte[] d) => d.Length >= 4 ? BitConverter.ToInt32(d, 0) : 0;

        void Handle(byte type, byte[] d)
        {
            switch (type)
            {
                case 0x01:
                    {
                        int off = SkipHeaders(d);
                        string sql = Encoding.Unicode.GetString(d, off, d.Length - off);
                        Execute(() => _session.ExecuteBatch(sql));
                        break;
                    }
                case 0x03:
                    Execute(() => Rpc(d));
                    break;
                case 0x0E:
                    {
                        var r = new BinaryReader(new MemoryStream(d)); r.BaseStream.Position = SkipHeaders(d);
                        ushort req = r.ReadUInt16();
                        Execute(() =>
                        {
                            // Only begin, commit and rollback requests do anything; any other
                            // transaction manager request, such as a savepoint, still gets a plain
                            // DONE, whereas SQL Server acts on it.
                            if (req == 5) _session.BeginTran();
                            else if (req == 7) _session.CommitTran(true);
                            else if (req == 8) _session.RollbackTran(true);
                            _out.Done(0xFD, 0, 0, 0);
                        });
                        break;
                    }
                default:
                    // Message types without a case here, bulk load among them, get error 4002,
                    // whereas SQL Server accepts bulk load.
                    _out.Message(true, 4002, 16, 1, $"Unsupported TDS message type {type}.", "", 0);
                    _out.Done(0xFD, Tds.DoneError, 0, 0); _out.Flush();
                    break;
            }
        }

        void Execute(Action action)
        {
            try
            {
                // One server-wide lock runs requests from all connections one after another,
                // whereas SQL Server runs sessions concurrently, so a long request here holds up
                // every other client.
                lock (_server.ExecLock) action();
                _out.Flush();
            }
            catch (CancelledException)
            {
                _attentionsAcked++;
                _out.Done(0xFD, Tds.DoneAttn, 0, 0); _out.Flush();
            }
        }

        void Rpc(byte[] d)
        {
            var r = new BinaryReader(new MemoryStream(d), Encoding.Unicode);
            r.BaseStream.Position = SkipHeaders(d);
            while (r.BaseStream.Position < d.Length)
            {
                ushort nameLen = r.ReadUInt16();
                string proc;
                if (nameLen == 0xFFFF)
                {
                    ushort id = r.ReadUInt16();
                    proc = id switch { 10 => "sp_executesql", 11 => "sp_prepare", 12 => "sp_execute", 13 => "sp_prepexec", 15 => "sp_unprepare", 1 => "sp_cursor", _ => "sp_proc" + id };
                }
                else proc = Encoding.Unicode.GetString(r.ReadBytes(nameLen * 2));
                r.ReadUInt16(); // option flags
                var args = new List<Arg>();
                while (r.BaseStream.Position < d.Length)
                {
                    byte peek = d[r.BaseStream.Position];
                    if (peek == 0x80 || peek == 0xFF || peek == 0xFE) { r.ReadByte(); break; }
                    int n = r.ReadByte();
                    string name = Encoding.Unicode.GetString(r.ReadBytes(n * 2));
                    byte status = r.ReadByte();
                    object value = SqlType.ReadParam(r, out var t);
                    args.Add(new Arg { Name = name == "" ? null : name, Value = value, Type = t, Output = (status & 1) != 0 });
                }
                bool last = r.BaseStream.Position >= d.Length;
                _session.ExecuteRpc(proc, args, last);
            }
        }
    }

    /// <summary>An argument of an RPC call or an EXEC statement.</summary>
    public sealed class Arg { public string Name; public object Value; public SqlType Type; public bool Output; public bool IsDefault; }

    public sealed class CancelledException : Exception { }
}
