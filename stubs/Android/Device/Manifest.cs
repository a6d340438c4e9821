// The device's reading of the app's manifest: the components from the [Activity], [Service],
// [BroadcastReceiver] and [IntentFilter] attributes (as Android reads the manifest generated from
// them), and the SDK level, version and permissions of the AndroidManifest.xml copied beside the app.
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Device
{
    public static partial class Device
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static XElement manifestElement;
        static (Assembly App, List<Component> List) components;

        /// <summary>An activity, service or receiver of the app: its manifest attribute and intent filters.</summary>
        public sealed record Component(Type Type, Attribute Info, IntentFilter[] Filters)
        {
            public ActivityAttribute Activity => Info as ActivityAttribute;
            public ComponentName Name => new(PackageName, Type.FullName);

            /// <summary>Whether other apps may start it: Exported as set in the attribute, else whether it has an intent
            /// filter (MainLauncher adds MAIN/LAUNCHER).</summary>
            public bool Exported => Type.GetCustomAttributesData().Single(a => a.AttributeType == Info.GetType()).NamedArguments
                .Where(a => a.MemberName == "Exported").Select(a => (bool?)a.TypedValue.Value).FirstOrDefault() ?? Filters.Length > 0 || Activity is { MainLauncher: true };

            internal string DeclaredName => Info switch
            {
                ActivityAttribute a => a.Name,
                ServiceAttribute s => s.Name,
                BroadcastReceiverAttribute r => r.Name,
                _ => null,
            };
        }

        public static XElement ManifestElement => manifestElement ??= XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;

        /// <summary>The [Application] attribute of the app's application class, or null.</summary>
        public static ApplicationAttribute ApplicationDeclaration => App?.GetTypes().Select(t => t.GetCustomAttribute<ApplicationAttribute>()).FirstOrDefault(a => a != null);

        public static int MinSdk => (int?)ManifestElement.Element("uses-sdk")?.Attribute(AndroidNs + "minSdkVersion") ?? 1;

        public static IEnumerable<string> DeclaredPermissions => ManifestElement.Elements("uses-permission").Select(e => (string)e.Attribute(AndroidNs + "name"));

        public static IReadOnlyList<Component> Components
        {
            get
            {
                var app = App;
                if (components.App != app)
                    components = (app, (app?.GetTypes() ?? []).Where(t => !t.IsAbstract)
                        .Select(t => new Component(t,
                            (Attribute)t.GetCustomAttribute<ActivityAttribute>() ?? (Attribute)t.GetCustomAttribute<ServiceAttribute>() ?? t.GetCustomAttribute<BroadcastReceiverAttribute>(),
                            t.GetCustomAttributes<IntentFilterAttribute>().Select(IntentFilter.From).ToArray()))
                        .Where(c => c.Info is not null and not BroadcastReceiverAttribute { Enabled: false }).ToList());
                return components.List;
            }
        }

        /// <summary>The component of that kind (activity, service or receiver attribute type) the name names, or null.</summary>
        static Component Find(ComponentName name, Type kind) => name == null || name.PackageName != PackageName ? null
            : Components.FirstOrDefault(c => kind.IsInstanceOfType(c.Info) && (c.Type == name.Type || c.Type.FullName == name.ClassName || c.DeclaredName == name.ClassName));
    }
}
