// The device's SharedPreferences: one XML file per name under DEVICE_DIR/shared_prefs, in Android's
// own file format, read once and written on Commit or Apply.
using System.Globalization;
using System.Xml.Linq;
using Android.Content;

namespace Device
{
    public sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new();
        readonly Dictionary<string, object> map = new();
        readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new();
        readonly string path;

        SharedPreferences(string path)
        {
            this.path = path;
            if (!File.Exists(path))
                return;
            foreach (var e in XDocument.Load(path).Root!.Elements())
            {
                var key = (string)e.Attribute("name");
                var value = (string)e.Attribute("value");
                map[key] = e.Name.LocalName switch
                {
                    "int" => int.Parse(value, CultureInfo.InvariantCulture),
                    "long" => long.Parse(value, CultureInfo.InvariantCulture),
                    "float" => float.Parse(value, CultureInfo.InvariantCulture),
                    "boolean" => bool.Parse(value),
                    "set" => e.Elements("string").Select(s => s.Value).ToList(),
                    _ => e.Value,
                };
            }
        }

        /// <summary>The preferences of that name in the current device directory; one instance each.</summary>
        public static SharedPreferences Get(string name)
        {
            var path = Path.Combine(Device.Folder("shared_prefs"), name + ".xml");
            lock (open)
            {
                if (!open.TryGetValue(path, out var prefs))
                    open[path] = prefs = new SharedPreferences(path);
                return prefs;
            }
        }

        public IDictionary<string, object> All { get { lock (map) return new Dictionary<string, object>(map); } }

        public bool Contains(string key) { lock (map) return key != null && map.ContainsKey(key); }

        T Read<T>(string key, T defValue)
        {
            lock (map)
                return map.TryGetValue(key, out var v) ? (T)v : defValue;
        }

        public string GetString(string key, string defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public long GetLong(string key, long defValue) => Read(key, defValue);
        public float GetFloat(string key, float defValue) => Read(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public ICollection<string> GetStringSet(string key, ICollection<string> defValues) => Read(key, defValues);

        public ISharedPreferencesEditor Edit() => new Editor(this);

        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (listeners)
                if (!listeners.Contains(listener))
                    listeners.Add(listener);
        }

        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (listeners)
                listeners.Remove(listener);
        }

        void Write(bool clear, Dictionary<string, object> changes)
        {
            var changed = new List<string>();
            lock (map)
            {
                if (clear)
                    map.Clear();
                foreach (var (key, value) in changes)
                {
                    if (value == null) map.Remove(key);
                    else map[key] = value;
                    changed.Add(key);
                }
                var root = new XElement("map", map.Select(p => p.Value switch
                {
                    string s => new XElement("string", new XAttribute("name", p.Key), s),
                    int i => new XElement("int", new XAttribute("name", p.Key), new XAttribute("value", i)),
                    long l => new XElement("long", new XAttribute("name", p.Key), new XAttribute("value", l)),
                    float f => new XElement("float", new XAttribute("name", p.Key), new XAttribute("value", f.ToString(CultureInfo.InvariantCulture))),
                    bool b => new XElement("boolean", new XAttribute("name", p.Key), new XAttribute("value", b ? "true" : "false")),
                    IEnumerable<string> set => new XElement("set", new XAttribute("name", p.Key), set.Select(s => new XElement("string", s))),
                    var other => new XElement("string", new XAttribute("name", p.Key), other.ToString()),
                }));
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).Save(path);
            }
            ISharedPreferencesOnSharedPreferenceChangeListener[] current;
            lock (listeners)
                current = listeners.ToArray();
            // Every key put is announced, even one whose value did not change, and on the
            // committing thread; Android announces only changed keys, on the main thread.
            foreach (var key in changed)
                foreach (var listener in current)
                    listener.OnSharedPreferenceChanged(this, key);
        }

        sealed class Editor(SharedPreferences prefs) : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly Dictionary<string, object> changes = new();
            bool clear;

            ISharedPreferencesEditor Put(string key, object value)
            {
                changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) => Put(key, values?.ToList());
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);

            public ISharedPreferencesEditor Clear()
            {
                clear = true;
                return this;
            }

            public bool Commit()
            {
                // The changes stay in this editor after a commit, so committing it again applies
                // them again; Android's editor starts empty afterwards.
                prefs.Write(clear, changes);
                return true;
            }

            /// <summary>
            /// This writes the file before returning, while Android's Apply updates memory at once
            /// and writes the file in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}
