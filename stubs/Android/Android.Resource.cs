// Stands in for Android.Resource, the framework's R: the framework ids the app and its layouts name,
// with the framework's values (and the texts of its strings and its layouts).
namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 0x01020002;
            public const int List = 0x0102000a;
            public const int Text1 = 0x01020014;
            public const int Text2 = 0x01020015;
            public const int Button1 = 0x01020019;
            public const int Button2 = 0x0102001a;
            public const int Button3 = 0x0102001b;
            public const int Home = 0x0102002c;
        }

        public sealed class Layout
        {
            public const int SimpleListItem2 = 0x01090004;
        }

        public sealed class String
        {
            public const int Cancel = 0x01040000;
            public const int Ok = 0x0104000a;
        }

        /// <summary>The framework's (English) texts of its strings.</summary>
        internal static readonly Dictionary<int, string> Texts = new() { [String.Cancel] = "Cancel", [String.Ok] = "OK" };

        /// <summary>The framework's layouts, kept as stand-in resources (stubs/Android/Resources/layout) by their framework names.</summary>
        internal static readonly Dictionary<int, string> Layouts = new() { [Layout.SimpleListItem2] = "simple_list_item_2" };

        /// <summary>The id of a framework reference such as "@android:id/text1", 0 when unknown.</summary>
        internal static int Find(string reference)
        {
            var body = reference.TrimStart('@', '?', '+')["android:".Length..];
            var parts = body.Split('/');
            var type = typeof(Resource).GetNestedTypes().FirstOrDefault(t => t.Name.Equals(parts[0], StringComparison.OrdinalIgnoreCase));
            var field = type?.GetFields().FirstOrDefault(f => f.Name.Equals(parts[^1].Replace("_", ""), StringComparison.OrdinalIgnoreCase));
            return field == null ? 0 : (int)field.GetRawConstantValue()!;
        }
    }
}
