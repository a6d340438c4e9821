// Stands in for Android.Views.LayoutInflater: reads Resources/layout/NAME.xml and builds its views.
// An element names its type by the Java name of a [Register] attribute or by the binding's naming
// rule; the view is made with its (Context, IAttributeSet) constructor, and the inflater applies
// android:id, text, hint, visibility, enabled, checked, padding, src and app:menu.
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public class InflateException(string message, Exception innerException = null) : Exception(message, innerException);

    public class LayoutInflater : Java.Lang.Object
    {
        internal const string AndroidNs = "http://schemas.android.com/apk/res/android";
        internal const string AppNs = "http://schemas.android.com/apk/res-auto";

        protected LayoutInflater(Context context) => Context = context;

        public virtual Context Context { get; }

        public static LayoutInflater From(Context context) => new(context);

        public static LayoutInflater FromContext(Context context) => From(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>Builds the layout; attached to root it returns root, else the layout's top view.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var file = File(resource);
            var top = XDocument.Load(file).Root!;
            if (top.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot)
                    throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                Children(top, root, file);
                return root;
            }
            var attrs = new XmlAttributes(top);
            var view = Create(root, top, attrs, file);
            var lp = root?.GenerateLayoutParams(attrs);
            if (lp != null && !attachToRoot)
                view.LayoutParameters = lp;
            Children(top, view, file);
            if (root != null && attachToRoot)
            {
                root.AddView(view, lp);
                return root;
            }
            return view;
        }

        static string File(int resource) => Content.Res.Resources.File(resource)
            ?? throw new Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));

        void Children(XElement parent, View view, string file)
        {
            foreach (var e in parent.Elements())
            {
                switch (e.Name.LocalName)
                {
                    case "requestFocus":
                        view.RequestFocus();
                        continue;
                    case "include":
                        // A parent that is no ViewGroup fails here with an InvalidCastException;
                        // Android throws InflateException for an include outside a ViewGroup.
                        Include(e, (ViewGroup)view);
                        continue;
                }
                var group = view as ViewGroup ?? throw new InflateException($"{file}: <{e.Name.LocalName}> inside {view.GetType().Name}, which is no ViewGroup");
                var attrs = new XmlAttributes(e);
                var child = Create(group, e, attrs, file);
                var lp = group.GenerateLayoutParams(attrs);
                Children(e, child, file);
                group.AddView(child, lp);
            }
        }

        void Include(XElement e, ViewGroup parent)
        {
            var layout = (string)e.Attribute("layout") ?? throw new InflateException("You must specify a layout in the include tag: <include layout=\"@layout/layoutID\" />");
            var file = File(ResId(layout));
            var top = XDocument.Load(file).Root!;
            if (top.Name.LocalName == "merge")
            {
                Children(top, parent, file);
                return;
            }
            var attrs = new XmlAttributes(top);
            var view = Create(parent, top, attrs, file);
            var own = new XmlAttributes(e);
            var lp = parent.GenerateLayoutParams(own.GetAttributeValue(AndroidNs, "layout_width") != null ? own : attrs);
            Children(top, view, file);
            if (own.GetAttributeValue(AndroidNs, "id") is { } id)
                view.Id = ResId(id);
            if (own.GetAttributeValue(AndroidNs, "visibility") is { } visibility)
                view.Visibility = Visibility(visibility);
            parent.AddView(view, lp);
        }

        /// <summary>Makes the element's view: first the activity's factory (fragments), then by type name.</summary>
        View Create(View parent, XElement e, XmlAttributes attrs, string file)
        {
            var name = e.Name.LocalName == "view" ? (string)e.Attribute("class") : e.Name.LocalName;
            // The factory is looked up along the context's base chain, and only an IFactory2 is
            // asked; Android asks the factories set on the inflater, a plain IFactory among them.
            for (var c = Context; c != null; c = (c as ContextWrapper)?.BaseContext)
                if (c is IFactory2 factory)
                {
                    if (factory.OnCreateView(parent, name, Context, attrs) is { } made)
                        return Apply(made, attrs);
                    break;
                }
            var type = Find(name) ?? throw new InflateException($"{file}: Error inflating class {name}: no such class");
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, [typeof(Context), typeof(IAttributeSet)])
                ?? throw new InflateException($"{file}: Error inflating class {name}: {type.FullName} has no (Context, IAttributeSet) constructor");
            View view;
            try
            {
                view = (View)ctor.Invoke([Context, attrs]);
            }
            catch (TargetInvocationException x)
            {
                throw new InflateException($"{file}: Error inflating class {name}", x.InnerException);
            }
            return Apply(view, attrs);
        }

        /// <summary>The view type of an element name: by [Register] name, else by the binding's naming rule.</summary>
        static Type Find(string name)
        {
            string[] candidates = name.Contains('.')
                ? [name, name.StartsWith("android.view.") ? "Android.Views." + name[13..] : name, name.StartsWith("com.google.") ? name[11..] : name]
                : ["Android.Widget." + name, "Android.Views." + name];
            return candidates.Select(global::Device.Device.JavaType).FirstOrDefault(t => t != null && typeof(View).IsAssignableFrom(t));
        }

        /// <summary>
        /// Here the inflater sets these attributes after the view is constructed; on Android each
        /// view's constructor reads them, so in this stub a constructor sees none of them applied
        /// yet.
        /// </summary>
        static View Apply(View v, XmlAttributes a)
        {
            string A(string name) => a.GetAttributeValue(AndroidNs, name);
            if (A("id") is { } id)
                v.Id = ResId(id);
            if (A("visibility") is { } visibility)
                v.Visibility = Visibility(visibility);
            if (A("enabled") is { } enabled)
                v.Enabled = enabled == "true";
            if (A("clickable") is { } clickable)
                v.Clickable = clickable == "true";
            if (A("focusable") is { } focusable)
                v.Focusable = focusable == "true";
            if (a.Names.Any(n => n.StartsWith("padding")))
            {
                // Here a side's own attribute wins over padding; on Android padding, when set,
                // overrides every per-side attribute.
                int P(params string[] names) => names.Select(A).FirstOrDefault(x => x != null) is { } p ? (int)v.Resources.Dimension(p) : 0;
                v.SetPadding(P("paddingStart", "paddingLeft", "paddingHorizontal", "padding"), P("paddingTop", "paddingVertical", "padding"),
                    P("paddingEnd", "paddingRight", "paddingHorizontal", "padding"), P("paddingBottom", "paddingVertical", "padding"));
            }
            if (v is TextView t)
            {
                if (A("text") is { } text)
                    t.Text = Text(text);
                if (A("hint") is { } hint)
                    t.Hint = Text(hint);
            }
            if (v is CompoundButton cb && A("checked") is { } isChecked)
                cb.Checked = isChecked == "true";
            if (v is ImageView iv && A("src") is { } src)
                iv.SetImageResource(ResId(src));
            // A view that holds a menu (toolbar, navigation view) inflates its own from app:menu.
            if (a.GetAttributeValue(AppNs, "menu") is { } menu)
                (v.GetType().GetMethod("InflateMenu", [typeof(int)]) ?? throw new InflateException($"{v.GetType().FullName} has app:menu but no InflateMenu(int)"))
                    .Invoke(v, [ResId(menu)]);
            return v;
        }

        static ViewStates Visibility(string value) => value switch
        {
            "gone" => ViewStates.Gone,
            "invisible" => ViewStates.Invisible,
            _ => ViewStates.Visible,
        };

        /// <summary>The id of a reference such as "@+id/x", "@string/x" or "@android:id/text1"; 0 when unknown.</summary>
        internal static int ResId(string reference) => reference.Contains("android:") ? Resource.Find(reference) : global::Device.Device.Resources.Id(reference);

        /// <summary>A text attribute: a string resource, or the literal with Android's string rules.</summary>
        internal static string Text(string value)
        {
            if (value == null)
                return null;
            if (value.StartsWith("@string/") || value.StartsWith("@android:string/"))
                return Content.Res.Resources.Instance.GetString(ResId(value));
            return global::Device.ResourceTable.Unescape(value);
        }

        public interface IFactory : IJavaObject
        {
            View OnCreateView(string name, Context context, IAttributeSet attrs);
        }

        public interface IFactory2 : IFactory
        {
            View OnCreateView(View parent, string name, Context context, IAttributeSet attrs);
        }

        /// <summary>The attributes of one layout element.</summary>
        sealed class XmlAttributes(XElement e) : Java.Lang.Object, IAttributeSet
        {
            readonly XAttribute[] attributes = e.Attributes().Where(a => !a.IsNamespaceDeclaration).ToArray();

            internal IEnumerable<string> Names => attributes.Where(a => a.Name.NamespaceName == AndroidNs).Select(a => a.Name.LocalName);

            public int AttributeCount => attributes.Length;

            public string GetAttributeName(int index) => attributes[index].Name.LocalName;

            public string GetAttributeValue(int index) => attributes[index].Value;

            public string GetAttributeValue(string namespaceURI, string name) => (string)e.Attribute(XName.Get(name, namespaceURI ?? ""));

            public int GetAttributeResourceValue(string namespaceURI, string attribute, int defaultValue)
                => GetAttributeValue(namespaceURI, attribute) is { } v && ResId(v) is var id and not 0 ? id : defaultValue;

            public bool GetAttributeBooleanValue(string namespaceURI, string attribute, bool defaultValue)
                => GetAttributeValue(namespaceURI, attribute) is { } v ? v == "true" : defaultValue;
        }
    }
}
