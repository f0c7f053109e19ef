// Stand-in for SQL Server: a simulated leaf-page layout per index, kept from the rows and the inserts, updates and
// deletes done on them; fragmentation, page counts and density are computed from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace SqlServerStandIn
{
    public sealed class Layout
    {
        public const int PageBytes = 8096;
        public sealed class Entry { public object[] Key; public long RowId; public int Size; }
        public sealed class Page { public int Phys; public List<Entry> Rows = new(); public int Bytes => Rows.Sum(r => r.Size + 2); }

        public List<Page> Pages = new();
        public int NextPhys;
        public bool[] Desc = new bool[0];

        int Compare(Entry a, Entry b)
        {
            for (int i = 0; i < Math.Min(a.Key.Length, b.Key.Length); i++)
            {
                int c = CompareValue(a.Key[i], b.Key[i]);
                if (c != 0) return i < Desc.Length && Desc[i] ? -c : c;
            }
            return a.RowId.CompareTo(b.RowId);
        }

        static int CompareValue(object x, object y)
        {
            if (x == null) return y == null ? 0 : -1;
            if (y == null) return 1;
            if (x is double dx && y is double dy) return dx.CompareTo(dy);
            if (x is double) return -1;
            if (y is double) return 1;
            // Strings compare ordinally ignoring case, whereas SQL Server orders key columns by
            // their collation, so accented letters and symbols can sort differently here.
            return string.Compare((string)x, (string)y, StringComparison.OrdinalIgnoreCase);
        }

        int FindPage(Entry e)
        {
            int lo = 0, hi = Pages.Count - 1, found = 0;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                if (Pages[mid].Rows.Count == 0 || Compare(Pages[mid].Rows[0], e) <= 0) { found = mid; lo = mid + 1; } else hi = mid - 1;
            }
            return found;
        }

        public void Insert(Entry e)
        {
            if (Pages.Count == 0) Pages.Add(new Page { Phys = NextPhys++ });
            int pi = FindPage(e);
            var page = Pages[pi];
            int pos = page.Rows.FindIndex(r => Compare(r, e) > 0);
            if (pos < 0) pos = page.Rows.Count;
            page.Rows.Insert(pos, e);
            if (page.Bytes <= PageBytes || page.Rows.Count == 1) return;
            var fresh = new Page { Phys = NextPhys++ };
            if (pi == Pages.Count - 1 && pos == page.Rows.Count - 1)
            {
                // ascending insert at the end of the index: start a new page instead of splitting
                fresh.Rows.Add(e); page.Rows.RemoveAt(pos);
            }
            else
            {
                int mid = page.Rows.Count / 2;
                fresh.Rows.AddRange(page.Rows.Skip(mid)); page.Rows.RemoveRange(mid, page.Rows.Count - mid);
            }
            Pages.Insert(pi + 1, fresh);
        }

        public void Delete(Entry e)
        {
            int pi = FindPage(e);
            for (int d = 0; d < Pages.Count; d++)
                foreach (int i in new[] { pi - d, pi + d }.Distinct())
                {
                    if (i < 0 || i >= Pages.Count) continue;
                    int k = Pages[i].Rows.FindIndex(r => r.RowId == e.RowId);
                    if (k < 0) continue;
                    Pages[i].Rows.RemoveAt(k);
                    if (Pages[i].Rows.Count == 0) Pages.RemoveAt(i);
                    return;
                }
        }

        /// <summary>REBUILD: rows in key order into new, contiguous pages filled to the fill factor.</summary>
        public void Rebuild(IEnumerable<Entry> rows, int fillFactor, bool reuse = false)
        {
            var all = rows.ToList();
            all.Sort(Compare);
            int cap = PageBytes * (fillFactor is > 0 and < 100 ? fillFactor : 100) / 100;
            var old = Pages.Select(p => p.Phys).OrderBy(x => x).ToList();
            var pages = new List<Page>();
            foreach (var e in all)
            {
                if (pages.Count == 0 || pages[^1].Rows.Count > 0 && pages[^1].Bytes + e.Size + 2 > cap) pages.Add(new Page());
                pages[^1].Rows.Add(e);
            }
            bool inPlace = reuse && old.Count >= pages.Count;
            // When the index already has at least as many pages, the new pages are numbered in a
            // run starting at its lowest old page, even over numbers the index never held (old
            // pages 3, 7, 9 become 3, 4, 5). SQL Server's REORGANIZE only moves rows among pages
            // the index already owns.
            for (int i = 0; i < pages.Count; i++) pages[i].Phys = inPlace ? old[0] + i : NextPhys + i;
            if (!inPlace) NextPhys += pages.Count;
            Pages = pages;
        }

        /// <summary>REORGANIZE: compacts the leaf pages and puts them back in key order on the pages the index has.</summary>
        public void Reorganize(int fillFactor) => Rebuild(Pages.SelectMany(p => p.Rows), fillFactor, reuse: true);

        public int OutOfOrder { get { int n = 0; for (int i = 1; i < Pages.Count; i++) if (Pages[i].Phys != Pages[i - 1].Phys + 1) n++; return n; } }

        public byte[] Save()
        {
            var ms = new MemoryStream(); var w = new BinaryWriter(ms);
            w.Write(NextPhys); w.Write(Desc.Length); foreach (var d in Desc) w.Write(d);
            w.Write(Pages.Count);
            foreach (var p in Pages)
            {
                w.Write(p.Phys); w.Write(p.Rows.Count);
                foreach (var r in p.Rows)
                {
                    w.Write(r.RowId); w.Write(r.Size); w.Write((byte)r.Key.Length);
                    foreach (var k in r.Key)
                        if (k == null) w.Write((byte)0);
                        else if (k is double d) { w.Write((byte)1); w.Write(d); }
                        else { w.Write((byte)2); w.Write((string)k); }
                }
            }
            return ms.ToArray();
        }

        public static Layout Load(byte[] data)
        {
            var r = new BinaryReader(new MemoryStream(data));
            var l = new Layout { NextPhys = r.ReadInt32() };
            l.Desc = new bool[r.ReadInt32()]; for (int i = 0; i < l.Desc.Length; i++) l.Desc[i] = r.ReadBoolean();
            int pages = r.ReadInt32();
            for (int i = 0; i < pages; i++)
            {
                var p = new Page { Phys = r.ReadInt32() };
                int n = r.ReadInt32();
                for (int j = 0; j < n; j++)
                {
                    var e = new Entry { RowId = r.ReadInt64(), Size = r.ReadInt32() };
                    e.Key = new object[r.ReadByte()];
                    for (int k = 0; k < e.Key.Length; k++)
                    {
                        byte tag = r.ReadByte();
                        e.Key[k] = tag == 0 ? null : tag == 1 ? r.ReadDouble() : r.ReadString();
                    }
                    p.Rows.Add(e);
                }
                l.Pages.Add(p);
            }
            return l;
        }

        public static object[] ParseKey(string json)
        {
            using var doc = JsonDocument.Parse(json);
            return doc.RootElement.EnumerateArray().Select(e => e.ValueKind switch
            {
                JsonValueKind.Number => (object)e.GetDouble(),
                JsonValueKind.String => e.GetString(),
                JsonValueKind.Null => null,
                _ => e.ToString()
            }).ToArray();
        }

        /// <summary>Size of a nonclustered index entry: its key, a row locator and the row overhead.</summary>
        public static int KeySize(object[] key) => 9 + 8 + key.Sum(k => k is double ? 8 : k is string s ? 2 + 2 * s.Length : 1);
    }

    /// <summary>A row change reported by the tracking triggers.</summary>
    public sealed record FragEvent(string Db, long ObjectId, int Op, long RowId, int Size, List<(int indexId, string key)> Keys);
}
