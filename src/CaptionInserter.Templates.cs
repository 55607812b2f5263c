using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;
using LocalizedStrings = DocumentStrings.LocalizedStrings;

namespace DocumentFormatting
{
    public static partial class CaptionInserter
    {
        /// <summary>
        /// Access to the stored templates that CaptionInserter applies by key or index.
        /// </summary>
        private static class i
        {
            private static TemplateStore store;
            private static readonly object storeLock = new object();

            /// <summary>
            /// The shared store, read from disk on first use.
            /// </summary>
            public static TemplateStore a()
            {
                lock (storeLock)
                {
                    if (store == null) store = TemplateStore.Load();
                    return store;
                }
            }
        }

        /// <summary>
        /// Header templates (A, a), signers (B) and recipient sets (b), read once from the JSON file
        /// TemplateStoreFile() in the support folder the glossary uses. The file holds one array per
        /// record type, named G, g, H and h, of objects whose fields are named after the record's
        /// accessors (A, B, b, ...). A missing or unreadable file gives empty lists.
        /// </summary>
        private sealed class TemplateStore
        {
            private readonly List<G> reportTemplates = new List<G>();
            private readonly List<g> secondaryTemplates = new List<g>();
            private readonly List<H> signers = new List<H>();
            private readonly List<h> recipientSets = new List<h>();

            public List<G> A() { return reportTemplates; }
            public List<g> a() { return secondaryTemplates; }
            public List<H> B() { return signers; }
            public List<h> b() { return recipientSets; }

            internal static TemplateStore Load()
            {
                TemplateStore loaded = new TemplateStore();
                try
                {
                    string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), LocalizedStrings.uM(), LocalizedStrings.TemplateStoreFile());
                    if (!File.Exists(path)) return loaded;
                    var root = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(path, Encoding.UTF8));
                    if (root == null) return loaded;
                    foreach (var fields in Entries(root, nameof(G))) loaded.reportTemplates.Add(new G(fields));
                    foreach (var fields in Entries(root, nameof(g))) loaded.secondaryTemplates.Add(new g(fields));
                    foreach (var fields in Entries(root, nameof(H))) loaded.signers.Add(new H(fields));
                    foreach (var fields in Entries(root, nameof(h))) loaded.recipientSets.Add(new h(fields));
                }
                catch { }
                return loaded;
            }

            private static IEnumerable<IDictionary<string, object>> Entries(Dictionary<string, object> root, string name)
            {
                if (root.TryGetValue(name, out object list) && list is IEnumerable items && !(list is string))
                {
                    foreach (object item in items)
                    {
                        if (item is IDictionary<string, object> fields) yield return fields;
                    }
                }
            }
        }

        /// <summary>
        /// A stored record: its fields by accessor name. A missing text is empty and a missing or
        /// unreadable size is 0, which the inserters replace by their defaults.
        /// </summary>
        private abstract class StoredRecord
        {
            private readonly IDictionary<string, object> fields;

            protected StoredRecord(IDictionary<string, object> values) { fields = values ?? new Dictionary<string, object>(); }

            protected string Text(string key)
            {
                return fields.TryGetValue(key, out object value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : LocalizedStrings.A();
            }

            protected float Size(string key)
            {
                try { return fields.TryGetValue(key, out object value) && value != null ? Convert.ToSingle(value, CultureInfo.InvariantCulture) : 0f; }
                catch { return 0f; }
            }
        }

        /// <summary>
        /// A header template: key A, parent agency B, agency C, place D and number E, with the sizes b
        /// (parent), c (agency), d (date) and e (number).
        /// </summary>
        private class G : StoredRecord
        {
            public G(IDictionary<string, object> values) : base(values) { }

            public string A() { return Text(nameof(A)); }
            public string B() { return Text(nameof(B)); }
            public string C() { return Text(nameof(C)); }
            public string D() { return Text(nameof(D)); }
            public string E() { return Text(nameof(E)); }
            public float b() { return Size(nameof(b)); }
            public float c() { return Size(nameof(c)); }
            public float d() { return Size(nameof(d)); }
            public float e() { return Size(nameof(e)); }
        }

        /// <summary>
        /// A header template for the larger-type header, laid out as G.
        /// </summary>
        private class g : G
        {
            public g(IDictionary<string, object> values) : base(values) { }
        }

        /// <summary>
        /// A signer: key A, title B and name D, with the sizes b (title) and d (name).
        /// </summary>
        private class H : StoredRecord
        {
            public H(IDictionary<string, object> values) : base(values) { }

            public string A() { return Text(nameof(A)); }
            public string B() { return Text(nameof(B)); }
            public string D() { return Text(nameof(D)); }
            public float b() { return Size(nameof(b)); }
            public float d() { return Size(nameof(d)); }
        }

        /// <summary>
        /// A recipients set: key A and text b, with the sizes B (title) and C (list).
        /// </summary>
        private class h : StoredRecord
        {
            public h(IDictionary<string, object> values) : base(values) { }

            public string A() { return Text(nameof(A)); }
            public string b() { return Text(nameof(b)); }
            public float B() { return Size(nameof(B)); }
            public float C() { return Size(nameof(C)); }
        }
    }
}
