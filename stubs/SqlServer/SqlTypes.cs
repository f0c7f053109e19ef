// Stand-in for SQL Server: T-SQL data types, their TDS encoding and their storage form in SQLite.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>A T-SQL type as declared ("int", "nvarchar(50)", "decimal(18,2)").</summary>
    public sealed class SqlType
    {
        public string Name;      // lower case base name
        public int Length;       // characters or bytes; -1 = MAX
        public byte Precision, Scale;

        public static readonly SqlType Int = new SqlType("int"), BigInt = new SqlType("bigint"), Float = new SqlType("float"),
            NVarChar = Parse("nvarchar(4000)"), DateTime = new SqlType("datetime"), Bit = new SqlType("bit"),
            Numeric38 = Parse("numeric(38,0)"), VarBinary = Parse("varbinary(8000)"), Guid = new SqlType("uniqueidentifier");

        SqlType(string name) { Name = name; }

        public static SqlType Parse(string decl)
        {
            if (string.IsNullOrWhiteSpace(decl)) return null;
            decl = decl.Trim().ToLowerInvariant().Replace("[", "").Replace("]", "");
            int p = decl.IndexOf('(');
            string name = (p < 0 ? decl : decl.Substring(0, p)).Trim();
            int sp = name.IndexOf(' ');
            if (sp > 0) name = name.Substring(0, sp);
            if (name.StartsWith("sys.")) name = name.Substring(4);
            var t = new SqlType(name);
            string[] args = p < 0 ? new string[0] : decl.Substring(p + 1).TrimEnd(')', ' ').Split(',');
            switch (name)
            {
                case "integer": t.Name = "int"; break;
                case "int": case "bigint": case "smallint": case "tinyint": case "bit": case "float": case "real": case "money":
                case "smallmoney": case "datetime": case "smalldatetime": case "datetime2": case "date": case "time":
                case "datetimeoffset": case "uniqueidentifier": case "text": case "ntext": case "image": case "xml":
                case "sysname": case "sql_variant": case "timestamp": case "rowversion":
                    break;
                case "decimal": case "numeric": case "dec":
                    t.Name = name == "dec" ? "decimal" : name;
                    t.Precision = (byte)(args.Length > 0 && args[0].Trim() != "" ? int.Parse(args[0]) : 18);
                    t.Scale = (byte)(args.Length > 1 ? int.Parse(args[1]) : 0);
                    break;
                case "char": case "varchar": case "nchar": case "nvarchar": case "binary": case "varbinary":
                    // No range check is made, so varchar(0), varchar(9000) or nvarchar(5000) are
                    // accepted, which SQL Server rejects. A varchar, varbinary or nvarchar
                    // declared without a length gets 4000 here, while SQL Server gives such a
                    // declaration a length of 1.
                    t.Length = args.Length > 0 && args[0].Trim() != "" ? (args[0].Trim() == "max" ? -1 : Math.Max(-1, int.Parse(args[0]))) : (name.StartsWith("var") || name == "nvarchar" ? 4000 : 1);
                    break;
                case "real_": break;
                // Names such as double, blob, clob and string, and the substring matches under
                // default, are mapped to T-SQL types where SQL Server reports an unknown data
                // type.
                case "double": t.Name = "float"; break;
                case "text_": break;
                case "numeric_": break;
                case "blob": t.Name = "varbinary"; t.Length = -1; break;
                case "clob": case "string": t.Name = "nvarchar"; t.Length = -1; break;
                default:
                    if (name.Contains("char") || name.Contains("text")) { t.Name = "nvarchar"; t.Length = 4000; }
                    else if (name.Contains("int")) t.Name = "int";
                    else if (name.Contains("real") || name.Contains("floa") || name.Contains("doub")) t.Name = "float";
                    else if (name == "num") { t.Name = "float"; }
                    else return null;
                    break;
            }
            if (t.Name == "sysname") { t.Name = "nvarchar"; t.Length = 128; }
            if (t.Name == "float" && args.Length > 0 && int.TryParse(args[0], out int bits) && bits <= 24) t.Name = "real";
            return t;
        }

        public override string ToString()
        {
            if (Name == "decimal" || Name == "numeric") return $"{Name}({Precision},{Scale})";
            if (IsChar || IsBinary) return $"{Name}({(Length < 0 ? "max" : Length.ToString())})";
            return Name;
        }

        /// <summary>The declaration used in SQLite DDL (MAX is written as -1).</summary>
        public string Decl => ToString().ToUpperInvariant().Replace("(MAX)", "(-1)");

        public bool IsChar => Name is "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "xml";
        public bool IsBinary => Name is "binary" or "varbinary" or "image" or "timestamp" or "rowversion";
        public bool IsDate => Name is "datetime" or "smalldatetime" or "datetime2" or "date" or "datetimeoffset";
        public bool IsInteger => Name is "int" or "bigint" or "smallint" or "tinyint" or "bit";
        public bool IsNumeric => IsInteger || Name is "float" or "real" or "decimal" or "numeric" or "money" or "smallmoney";
        int Rank => Name switch { "bit" => 1, "tinyint" => 2, "smallint" => 3, "int" => 4, "bigint" => 5, "smallmoney" => 6, "money" => 7, "decimal" or "numeric" => 8, "real" => 9, "float" => 10, _ => IsDate ? 11 : 0 };

        /// <summary>Result type of arithmetic on two operands (data type precedence).</summary>
        public static SqlType Promote(SqlType a, SqlType b)
        {
            if (a == null) return b;
            if (b == null) return a;
            if (a.IsChar && b.IsChar) return a.Length < 0 || b.Length < 0 || a.Name.StartsWith("n") || b.Name.StartsWith("n") ? NVarChar : a;
            return a.Rank >= b.Rank ? a : b;
        }

        /// <summary>Size in bytes of a value of this type in a data row (strings use their stored length).</summary>
        public int FixedSize => Name switch
        {
            "bit" or "tinyint" => 1, "smallint" => 2, "int" or "real" or "smalldatetime" or "smallmoney" => 4,
            "bigint" or "float" or "datetime" or "money" or "datetime2" => 8, "date" => 3, "uniqueidentifier" => 16,
            "decimal" or "numeric" => Precision <= 9 ? 5 : Precision <= 19 ? 9 : Precision <= 28 ? 13 : 17,
            "nchar" => 2 * Math.Max(1, Length), "char" or "binary" => Math.Max(1, Length), _ => 0
        };

        // ---- storage form in SQLite ----

        public static string FormatDate(System.DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

        public static bool TryParseDate(object v, out System.DateTime d)
        {
            d = default;
            if (v is System.DateTime dt) { d = dt; return true; }
            if (v is string s)
            {
                s = s.Trim();
                string[] fmts = { "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd", "yyyyMMdd", "yyyy-MM-ddTHH:mm:ss.fff", "yyyy-MM-ddTHH:mm:ss", "yyyyMMdd HH:mm:ss" };
                if (System.DateTime.TryParseExact(s, fmts, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return true;
                return System.DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
            }
            if (v is long || v is double) { d = new System.DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v)); return true; }
            return false;
        }

        /// <summary>Converts a value to the SQLite form for this type (an explicit CAST or an assignment).</summary>
        public object Coerce(object v)
        {
            if (v == null || v is DBNull) return null;
            try
            {
                if (IsInteger)
                {
                    // Integer targets get no overflow check: 300 stays 300 as tinyint, where SQL
                    // Server raises an arithmetic overflow. Binary input becomes its byte count
                    // rather than its bytes read as a number.
                    long l = v switch { long x => x, double x => (long)Math.Truncate(x), string s => long.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture), byte[] b => b.Length, _ => Convert.ToInt64(v) };
                    return Name == "bit" ? (l != 0 ? 1L : 0L) : l;
                }
                if (IsNumeric)
                {
                    // Decimal, numeric and money values are held as double, so digits past about
                    // 15 significant ones are lost, unlike SQL Server's exact decimal of up to 38
                    // digits.
                    double d = v is string s ? double.Parse(s.Trim(), CultureInfo.InvariantCulture) : Convert.ToDouble(v);
                    // Math.Round here rounds halves to even: 0.125 at scale 2 gives 0.12, where
                    // SQL Server rounds half away from zero to 0.13.
                    if (Name is "decimal" or "numeric" or "money" or "smallmoney") d = Math.Round(d, Name.Contains("money") ? 4 : Scale);
                    return d;
                }
                if (IsDate)
                {
                    if (!TryParseDate(v, out var d)) throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
                    if (Name == "date") d = d.Date;
                    return FormatDate(d);
                }
                if (Name == "uniqueidentifier") return v is byte[] g ? new System.Guid(g).ToString().ToUpperInvariant() : System.Guid.Parse(v.ToString()).ToString().ToUpperInvariant();
                // Strings become UTF-8 bytes and numbers eight little-endian bytes. SQL Server
                // converts varchar by its code page, nvarchar as UTF-16, and an int to four
                // big-endian bytes, so CAST(1 AS varbinary) there is 0x00000001.
                if (IsBinary) return v is byte[] ? v : v is string s2 ? Encoding.UTF8.GetBytes(s2) : BitConverter.GetBytes(Convert.ToInt64(v));
                if (IsChar)
                {
                    // A float is written in plain notation with up to 15 decimals, whereas SQL
                    // Server's CAST of float to varchar keeps at most six significant digits and
                    // may switch to exponent form.
                    string s = v is double dd ? dd.ToString("0.###############", CultureInfo.InvariantCulture) : v is byte[] bb ? Encoding.UTF8.GetString(bb) : Convert.ToString(v, CultureInfo.InvariantCulture);
                    // Strings that are too long are cut to Length without error, on assignment as
                    // well as on CAST, where an INSERT or UPDATE in SQL Server raises a truncation
                    // error with ANSI_WARNINGS on. Binary values are not cut at all.
                    if (Length > 0 && s.Length > Length && Name is "varchar" or "nvarchar" or "char" or "nchar") s = s.Substring(0, Length);
                    return s;
                }
            }
            catch (SqlError) { throw; }
            catch (Exception)
            {
                throw new SqlError(245, $"Conversion failed when converting the value '{v}' to data type {Name}.");
            }
            return v;
        }

        /// <summary>The type of a value that has no declared type.</summary>
        public static SqlType OfValue(object v) => v switch
        {
            long l => l is >= int.MinValue and <= int.MaxValue ? Int : BigInt,
            double => Float,
            byte[] => VarBinary,
            string => NVarChar,
            _ => null
        };

        // ---- TDS ----

        /// <summary>Writes TYPE_INFO for COLMETADATA.</summary>
        public void WriteTypeInfo(BinaryWriter w, bool plp)
        {
            switch (Name)
            {
                case "tinyint": w.Write((byte)0x26); w.Write((byte)1); break;
                case "smallint": w.Write((byte)0x26); w.Write((byte)2); break;
                case "int": w.Write((byte)0x26); w.Write((byte)4); break;
                case "bigint": w.Write((byte)0x26); w.Write((byte)8); break;
                case "bit": w.Write((byte)0x68); w.Write((byte)1); break;
                case "real": w.Write((byte)0x6D); w.Write((byte)4); break;
                case "float": w.Write((byte)0x6D); w.Write((byte)8); break;
                // smallmoney is announced as 8-byte money, where SQL Server sends length 4 for it.
                case "money": case "smallmoney": w.Write((byte)0x6E); w.Write((byte)8); break;
                case "decimal": case "numeric":
                    // Every decimal is announced with the 17-byte maximum length, and a precision
                    // of 0 is sent as 18. SQL Server sends 5, 9, 13 or 17 according to the
                    // precision.
                    w.Write((byte)(Name == "decimal" ? 0x6A : 0x6C)); w.Write((byte)17); w.Write(Precision == 0 ? (byte)18 : Precision); w.Write(Scale); break;
                case "datetime": case "smalldatetime": case "datetime2": case "date": case "datetimeoffset":
                    // smalldatetime, datetime2, date and datetimeoffset all go out as 8-byte
                    // datetime. This drops any time zone offset and any precision finer than
                    // datetime's 1/300 second, where SQL Server on TDS 7.3 and later sends each as
                    // its own type.
                    w.Write((byte)0x6F); w.Write((byte)8); break;
                case "uniqueidentifier": w.Write((byte)0x24); w.Write((byte)16); break;
                default:
                    if (IsBinary) { w.Write((byte)0xA5); w.Write(plp ? (ushort)0xFFFF : (ushort)8000); }
                    else { w.Write((byte)0xE7); w.Write(plp ? (ushort)0xFFFF : (ushort)8000); w.Write(Tds.Collation); }
                    break;
            }
        }

        /// <summary>Writes a value (SQLite storage form) in the column's TDS encoding.</summary>
        public void WriteValue(BinaryWriter w, object v, bool plp)
        {
            if (v is DBNull) v = null;
            switch (Name)
            {
                case "tinyint": case "smallint": case "int": case "bigint":
                    {
                        int n = Name == "tinyint" ? 1 : Name == "smallint" ? 2 : Name == "int" ? 4 : 8;
                        if (v == null) { w.Write((byte)0); return; }
                        long l = (long)Coerce(v);
                        w.Write((byte)n);
                        if (n == 1) w.Write((byte)l); else if (n == 2) w.Write((short)l); else if (n == 4) w.Write((int)l); else w.Write(l);
                        return;
                    }
                case "bit":
                    if (v == null) { w.Write((byte)0); return; }
                    w.Write((byte)1); w.Write((byte)((long)Coerce(v) != 0 ? 1 : 0)); return;
                case "real": case "float":
                    if (v == null) { w.Write((byte)0); return; }
                    double d = (double)Coerce(v);
                    if (Name == "real") { w.Write((byte)4); w.Write((float)d); } else { w.Write((byte)8); w.Write(d); }
                    return;
                case "money": case "smallmoney":
                    {
                        if (v == null) { w.Write((byte)0); return; }
                        long m = (long)Math.Round((double)Coerce(v) * 10000);
                        w.Write((byte)8); w.Write((int)(m >> 32)); w.Write((uint)(m & 0xFFFFFFFF)); return;
                    }
                case "decimal": case "numeric":
                    {
                        if (v == null) { w.Write((byte)0); return; }
                        decimal dec = v is long lv ? lv : v is double dv ? (decimal)dv : decimal.Parse(v.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture);
                        dec = Math.Round(dec, Scale);
                        var big = new System.Numerics.BigInteger(Math.Abs(dec) * (decimal)Math.Pow(10, Scale));
                        byte[] mag = new byte[16];
                        big.ToByteArray().AsSpan(0, Math.Min(16, big.ToByteArray().Length)).CopyTo(mag);
                        w.Write((byte)17); w.Write((byte)(dec < 0 ? 0 : 1)); w.Write(mag); return;
                    }
                case "datetime": case "smalldatetime": case "datetime2": case "date": case "datetimeoffset":
                    {
                        if (v == null || !TryParseDate(v, out var dt)) { w.Write((byte)0); return; }
                        var baseDate = new System.DateTime(1900, 1, 1);
                        int days = (int)Math.Floor((dt - baseDate).TotalDays);
                        double ms = (dt - baseDate.AddDays(days)).TotalMilliseconds;
                        w.Write((byte)8); w.Write(days); w.Write((uint)Math.Round(ms * 0.3)); return;
                    }
                case "uniqueidentifier":
                    if (v == null) { w.Write((byte)0); return; }
                    w.Write((byte)16); w.Write((v is byte[] gb && gb.Length == 16 ? new System.Guid(gb) : System.Guid.Parse(v.ToString())).ToByteArray()); return;
                default:
                    {
                        byte[] data = v == null ? null : IsBinary ? (byte[])Coerce(v) : Encoding.Unicode.GetBytes((string)Coerce(v));
                        if (plp)
                        {
                            if (data == null) { w.Write(ulong.MaxValue); return; }
                            w.Write((ulong)data.Length);
                            if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
                            w.Write(0);
                        }
                        else
                        {
                            if (data == null) { w.Write((ushort)0xFFFF); return; }
                            w.Write((ushort)data.Length); w.Write(data);
                        }
                        return;
                    }
            }
        }

        /// <summary>Reads an RPC parameter's TYPE_INFO and value; returns the value in SQLite storage form.</summary>
        public static object ReadParam(BinaryReader r, out SqlType type)
        {
            byte tok = r.ReadByte();
            type = null;
            switch (tok)
            {
                case 0x1F: type = Int; return null;
                case 0x30: type = Parse("tinyint"); return (long)r.ReadByte();
                case 0x32: type = Bit; return (long)r.ReadByte();
                case 0x34: type = Parse("smallint"); return (long)r.ReadInt16();
                case 0x38: type = Int; return (long)r.ReadInt32();
                case 0x7F: type = BigInt; return r.ReadInt64();
                case 0x3B: type = Parse("real"); return (double)r.ReadSingle();
                case 0x3E: type = Float; return r.ReadDouble();
                case 0x3D: type = DateTime; return ReadDateTime(r, 8);
                case 0x3A: type = DateTime; return ReadDateTime(r, 4);
                case 0x3C: type = Parse("money"); return ReadMoney(r, 8);
                case 0x7A: type = Parse("money"); return ReadMoney(r, 4);
                case 0x24: { r.ReadByte(); type = Guid; int n = r.ReadByte(); return n == 0 ? null : new System.Guid(r.ReadBytes(16)).ToString().ToUpperInvariant(); }
                case 0x26:
                    {
                        int max = r.ReadByte(); type = max == 1 ? Parse("tinyint") : max == 2 ? Parse("smallint") : max == 8 ? BigInt : Int;
                        int n = r.ReadByte();
                        return n switch { 0 => null, 1 => (long)r.ReadByte(), 2 => (long)r.ReadInt16(), 4 => (long)r.ReadInt32(), _ => r.ReadInt64() };
                    }
                case 0x68: { r.ReadByte(); type = Bit; int n = r.ReadByte(); return n == 0 ? null : (long)r.ReadByte(); }
                case 0x6D: { int max = r.ReadByte(); type = max == 4 ? Parse("real") : Float; int n = r.ReadByte(); return n == 0 ? null : n == 4 ? (double)r.ReadSingle() : r.ReadDouble(); }
                case 0x6E: { r.ReadByte(); type = Parse("money"); int n = r.ReadByte(); return n == 0 ? null : ReadMoney(r, n); }
                case 0x6F: { r.ReadByte(); type = DateTime; int n = r.ReadByte(); return n == 0 ? null : ReadDateTime(r, n); }
                case 0x37: case 0x3F: case 0x6A: case 0x6C:
                    {
                        r.ReadByte(); byte prec = r.ReadByte(), scale = r.ReadByte();
                        type = Parse($"decimal({prec},{scale})");
                        int n = r.ReadByte(); if (n == 0) return null;
                        bool pos = r.ReadByte() == 1;
                        byte[] mag = r.ReadBytes(n - 1);
                        var big = new System.Numerics.BigInteger(mag, isUnsigned: true);
                        // Decimal parameters become double, so precisions beyond about 15 digits
                        // lose their last digits.
                        double dv = (double)big / Math.Pow(10, scale);
                        return pos ? dv : -dv;
                    }
                case 0x28: { type = Parse("date"); int n = r.ReadByte(); return n == 0 ? null : FormatDate(new System.DateTime(1, 1, 1).AddDays(Read3(r))); }
                // time parameters become HH:mm:ss.fff text, so digits finer than a millisecond are
                // dropped, unlike SQL Server's time, which keeps up to 100 ns.
                case 0x29: { byte sc = r.ReadByte(); type = Parse("time"); int n = r.ReadByte(); if (n == 0) return null; var t = ReadTime(r, n, sc); return new System.DateTime(1900, 1, 1).Add(t).ToString("HH:mm:ss.fff"); }
                case 0x2A: case 0x2B:
                    {
                        byte sc = r.ReadByte(); type = DateTime; int n = r.ReadByte(); if (n == 0) return null;
                        int tlen = n - 3 - (tok == 0x2B ? 2 : 0);
                        var t = ReadTime(r, tlen, sc); var d = new System.DateTime(1, 1, 1).AddDays(Read3(r)).Add(t);
                        // The offset is read and discarded, so a datetimeoffset keeps only its
                        // date and time, unlike SQL Server, which stores the offset with the
                        // value.
                        if (tok == 0x2B) r.ReadInt16();
                        return FormatDate(d);
                    }
                case 0x2F: case 0x27: case 0x2D: case 0x25:
                    {
                        // The five collation bytes are skipped and 8-bit strings are decoded as
                        // Latin-1, not by the code page that collation names as SQL Server does.
                        r.ReadByte(); bool bin = tok == 0x2D || tok == 0x25; if (!bin) r.ReadBytes(5);
                        type = bin ? VarBinary : Parse("varchar(8000)");
                        int n = r.ReadByte(); if (n == 0xFF) return null; var b = r.ReadBytes(n);
                        return bin ? b : Encoding.Latin1.GetString(b);
                    }
                case 0xA5: case 0xA7: case 0xAD: case 0xAF: case 0xE7: case 0xEF:
                    {
                        ushort max = r.ReadUInt16(); bool bin = tok == 0xA5 || tok == 0xAD; bool uni = tok == 0xE7 || tok == 0xEF;
                        if (!bin) r.ReadBytes(5);
                        type = bin ? VarBinary : uni ? NVarChar : Parse("varchar(8000)");
                        byte[] b;
                        if (max == 0xFFFF) { b = ReadPlp(r); if (bin || uni) type = Parse(bin ? "varbinary(max)" : "nvarchar(max)"); }
                        else { ushort n = r.ReadUInt16(); b = n == 0xFFFF ? null : r.ReadBytes(n); }
                        if (b == null) return null;
                        return bin ? b : uni ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                    }
                case 0x23: case 0x63: case 0x22:
                    {
                        r.ReadInt32(); if (tok != 0x22) r.ReadBytes(5);
                        type = tok == 0x22 ? VarBinary : Parse("nvarchar(max)");
                        int n = r.ReadInt32(); if (n == -1) return null; var b = r.ReadBytes(n);
                        return tok == 0x22 ? b : tok == 0x63 ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                    }
                default: throw new SqlError(8016, $"The incoming RPC has an unsupported parameter type 0x{tok:X2}.");
            }
        }

        static int Read3(BinaryReader r) { var b = r.ReadBytes(3); return b[0] | b[1] << 8 | b[2] << 16; }
        static TimeSpan ReadTime(BinaryReader r, int n, byte scale)
        {
            var b = r.ReadBytes(n); long v = 0; for (int i = n - 1; i >= 0; i--) v = v << 8 | b[i];
            return TimeSpan.FromTicks(v * (long)Math.Pow(10, 7 - scale));
        }
        static object ReadDateTime(BinaryReader r, int n)
        {
            var d = n == 4 ? new System.DateTime(1900, 1, 1).AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16())
                           : new System.DateTime(1900, 1, 1).AddDays(r.ReadInt32()).AddMilliseconds(Math.Round(r.ReadUInt32() / 0.3));
            return FormatDate(d);
        }
        static object ReadMoney(BinaryReader r, int n) => n == 4 ? r.ReadInt32() / 10000.0 : (((long)r.ReadInt32() << 32) | r.ReadUInt32()) / 10000.0;
        static byte[] ReadPlp(BinaryReader r)
        {
            ulong total = r.ReadUInt64();
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            for (int n; (n = r.ReadInt32()) != 0;) ms.Write(r.ReadBytes(n));
            return ms.ToArray();
        }
    }

    /// <summary>A SQL error sent to the client as an ERROR token.</summary>
    public sealed class SqlError : Exception
    {
        public int Number; public byte Class, State = 1;
        public SqlError(int number, string message, byte cls = 16) : base(message) { Number = number; Class = cls; }
    }
}
