// The device's class loader for names that resources give (preference screens, a layout's
// app:layoutManager): a class by the Java name of its [Register] attribute, else by the binding's
// naming rule (androidx.preference.ListPreference -> AndroidX.Preference.ListPreference).
using System.Reflection;

namespace Device
{
    public static partial class Device
    {
        static Dictionary<string, Type> javaTypes;

        /// <summary>The type a Java class name stands for, null when there is none.</summary>
        internal static Type JavaType(string name)
        {
            if (javaTypes == null)
            {
                var map = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
                var assemblies = new List<Assembly> { typeof(Device).Assembly };
                if (App != null)
                    assemblies.AddRange(App.GetReferencedAssemblies().Select(Assembly.Load).Prepend(App));
                foreach (var t in assemblies.Distinct().SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(Java.Lang.Object))))
                {
                    map.TryAdd(t.FullName!.Replace('+', '.'), t);
                    if (t.GetCustomAttribute<Android.Runtime.RegisterAttribute>(false) is { } r)
                        map[r.Name.Replace('/', '.')] = t;
                }
                javaTypes = map;
            }
            return javaTypes.GetValueOrDefault(name) ?? (name.StartsWith("com.") ? javaTypes.GetValueOrDefault(name[4..]) : null);
        }
    }
}
