// Stand-in for SQL Server: the acceptor side of a Windows login (NTLM, bare or inside SPNEGO) in the TDS SSPI exchange.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Answers the client's NTLM NEGOTIATE with a CHALLENGE and takes the user from its AUTHENTICATE. The user must be
    /// listed in the NTLM user file (DOMAIN:user:password lines); the response hash is not checked.
    /// </summary>
    public sealed class NtlmAcceptor
    {
        static readonly byte[] Signature = Encoding.ASCII.GetBytes("NTLMSSP\0");
        static readonly byte[] NtlmOid = { 0x06, 0x0A, 0x2B, 0x06, 0x01, 0x04, 0x01, 0x82, 0x37, 0x02, 0x02, 0x0A };
        readonly List<(string domain, string user)> _users;
        bool _spnego;
        public bool Complete;
        public string UserName;

        public NtlmAcceptor(List<(string domain, string user)> users) { _users = users; }

        public byte[] Step(byte[] token)
        {
            if (token.Length > 0 && (token[0] == 0x60 || token[0] == 0xA0 || token[0] == 0xA1)) _spnego = true;
            int at = IndexOf(token, Signature);
            if (at < 0) throw new SqlError(18452, "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication. (no NTLM token)");
            var msg = token.AsSpan(at).ToArray();
            int type = BitConverter.ToInt32(msg, 8);
            if (type == 1) return Wrap(Challenge(BitConverter.ToUInt32(msg, 12)), first: true);
            if (type == 3)
            {
                uint flags = BitConverter.ToUInt32(msg, 60);
                bool uni = (flags & 1) != 0;
                string Field(int pos)
                {
                    int len = BitConverter.ToUInt16(msg, pos), off = BitConverter.ToInt32(msg, pos + 4);
                    return uni ? Encoding.Unicode.GetString(msg, off, len) : Encoding.ASCII.GetString(msg, off, len);
                }
                string domain = Field(28), user = Field(36);
                // Unlike a Windows domain check, an empty domain in the message or in the user
                // file matches any domain. Only the user name must then agree, ignoring case.
                if (!_users.Any(u => string.Equals(u.user, user, StringComparison.OrdinalIgnoreCase)
                                     && (domain == "" || u.domain == "" || string.Equals(u.domain, domain, StringComparison.OrdinalIgnoreCase))))
                    throw new SqlError(18456, $"Login failed for user '{domain}\\{user}'.");
                UserName = domain == "" ? user : domain + "\\" + user;
                Complete = true;
                return null;
            }
            throw new SqlError(18452, "Login failed: unexpected NTLM message.");
        }

        byte[] Challenge(uint clientFlags)
        {
            const uint keep = 0x1 | 0x4 | 0x10 | 0x20 | 0x200 | 0x8000 | 0x80000 | 0x02000000 | 0x20000000 | 0x40000000 | 0x80000000;
            uint flags = (clientFlags & keep) | 0x10000 | 0x800000 | 0x200;
            if ((clientFlags & 1) == 0) flags |= 0x2;
            string domain = Environment.GetEnvironmentVariable("USERDOMAIN") ?? (_users.Count > 0 && _users[0].domain != "" ? _users[0].domain : "WORKGROUP");
            string host = Environment.MachineName.ToUpperInvariant();
            var info = new MemoryStream(); var iw = new BinaryWriter(info);
            void Av(ushort id, byte[] v) { iw.Write(id); iw.Write((ushort)v.Length); iw.Write(v); }
            Av(2, Encoding.Unicode.GetBytes(domain)); Av(1, Encoding.Unicode.GetBytes(host));
            Av(4, Encoding.Unicode.GetBytes(domain.ToLowerInvariant())); Av(3, Encoding.Unicode.GetBytes(host.ToLowerInvariant()));
            Av(7, BitConverter.GetBytes(DateTime.UtcNow.ToFileTimeUtc())); Av(0, new byte[0]);
            byte[] target = Encoding.Unicode.GetBytes(domain), ti = info.ToArray();
            var ms = new MemoryStream(); var w = new BinaryWriter(ms);
            w.Write(Signature); w.Write(2);
            w.Write((ushort)target.Length); w.Write((ushort)target.Length); w.Write(56);
            w.Write(flags);
            var challenge = new byte[8]; Random.Shared.NextBytes(challenge); w.Write(challenge);
            w.Write(0L);
            w.Write((ushort)ti.Length); w.Write((ushort)ti.Length); w.Write(56 + target.Length);
            w.Write(new byte[] { 6, 1, 0xB1, 0x1D, 0, 0, 0, 15 });
            w.Write(target); w.Write(ti);
            return ms.ToArray();
        }

        byte[] Wrap(byte[] ntlm, bool first)
        {
            if (!_spnego) return ntlm;
            var seq = Concat(Der(0xA0, new byte[] { 0x0A, 0x01, 0x01 }), Der(0xA1, NtlmOid), Der(0xA2, Der(0x04, ntlm)));
            return Der(0xA1, Der(0x30, seq));
        }

        static byte[] Der(byte tag, byte[] content)
        {
            var ms = new MemoryStream(); ms.WriteByte(tag);
            int n = content.Length;
            if (n < 0x80) ms.WriteByte((byte)n);
            else if (n < 0x100) { ms.WriteByte(0x81); ms.WriteByte((byte)n); }
            else { ms.WriteByte(0x82); ms.WriteByte((byte)(n >> 8)); ms.WriteByte((byte)n); }
            ms.Write(content);
            return ms.ToArray();
        }

        static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

        static int IndexOf(byte[] hay, byte[] needle)
        {
            for (int i = 0; i + needle.Length <= hay.Length; i++)
                if (hay.AsSpan(i, needle.Length).SequenceEqual(needle)) return i;
            return -1;
        }

        /// <summary>Reads DOMAIN:user:password lines.</summary>
        public static List<(string, string)> LoadUsers(string path)
        {
            var list = new List<(string, string)>();
            if (path == null || !File.Exists(path)) return list;
            foreach (var line in File.ReadAllLines(path))
            {
                var p = line.Trim().Split(':');
                // Only the first two fields are kept and the password field is never read. A line
                // with just DOMAIN:user is accepted, and lines starting with # are skipped.
                if (p.Length >= 2 && !line.TrimStart().StartsWith("#")) list.Add((p[0], p[1]));
            }
            return list;
        }
    }
}
