// The device's display: the current screen as text. The top activity, every visible view that has
// an id or text as `id: Type "text"` (plus checked/disabled, a Java view's size, a finger held on it), list items
// numbered under their list and an open drop-down's rows under its field, the toolbar and drawer
// menus, a map's markers and circles, and the open popup menu and dialogs on top; the document picker while it is open, and the
// home screen (HomeScreen.cs) while no activity of the app is started.
using System.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Device
{
    public static partial class Device
    {
        /// <summary>The name of a view id: the app's resource name, else the framework's (button1 ...).</summary>
        public static string IdName(int id)
        {
            if (id <= 0)
                return null;
            if (Resources.Name(id) is { } name)
                return name;
            var field = typeof(Android.Resource.Id).GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue()! == id);
            return field == null ? null : char.ToLowerInvariant(field.Name[0]) + field.Name[1..];
        }

        /// <summary>The id of a view or menu item by name, app ids first.</summary>
        public static int IdOf(string name)
        {
            int id = Resources.Id("id", name);
            if (id != 0)
                return id;
            var field = typeof(Android.Resource.Id).GetFields().FirstOrDefault(f => f.IsLiteral && f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            return field == null ? 0 : (int)field.GetRawConstantValue()!;
        }

        public static string Screen() => Main.Invoke(() =>
        {
            Traverse();
            var sb = new StringBuilder();
            if (PendingPick is { } pick)
                sb.Append($"== files: {pick.Action} {pick.Type} {pick.GetStringExtra(Android.Content.Intent.ExtraTitle)}".TrimEnd()).Append(" ==\n");
            else if (Top is { started: true } top)
            {
                sb.Append("== ").Append(top.GetType().Name).Append(" ==\n");
                Describe(top.Window.DecorView, sb, "");
            }
            else
                DescribeHome(sb);
            foreach (var dialog in Top is { started: true } && PendingPick == null ? Dialogs : [])
            {
                sb.Append("== dialog").Append(dialog.title is { Length: > 0 } t ? $" \"{t}\"" : "").Append(" ==\n");
                Describe(dialog.Window.DecorView, sb, "");
            }
            foreach (var popup in Popups.ToList())
                sb.Append("== popup menu ==\n").Append(MenuText(popup, "")).Append('\n');
            return sb.ToString().TrimEnd('\n');
        });

        public static void PrintScreen() => Print(Screen());

        static string MenuText(IMenu menu, string indent) => string.Join("\n", Enumerable.Range(0, menu.Size()).Select(menu.GetItem).Where(i => i.IsVisible)
            .Select((item, n) => $"{indent}{n}: {IdName(item.ItemId) ?? "item"} \"{item.TitleFormatted}\"" + (item.IsChecked ? " (checked)" : "") + (item.IsEnabled ? "" : " (disabled)")));

        static void Describe(View view, StringBuilder sb, string indent)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                return;
            var line = Line(view);
            if (line != null)
                sb.Append(indent).Append(line).Append('\n');
            if (view is Android.Gms.Maps.MapView map)
                sb.Append(MapText(map, indent));
            var menu = view switch
            {
                AndroidX.AppCompat.Widget.Toolbar t => t.Menu,
                Google.Android.Material.Navigation.NavigationView n => n.Menu,
                _ => null,
            };
            if (menu != null && MenuText(menu, indent + "    ") is { Length: > 0 } items)
                sb.Append(indent).Append("  menu:\n").Append(items).Append('\n');
            if (view is RecyclerView or AdapterView || view is AutoCompleteTextView { DropDownList: not null })
            {
                var group = (view as AutoCompleteTextView)?.DropDownList ?? (ViewGroup)view;
                for (int i = 0; i < group.ChildCount; i++)
                    sb.Append(indent).Append("  ").Append(i).Append(": ").Append(ItemText(group.GetChildAt(i))).Append('\n');
                return;
            }
            if (CurrentPage(view) is { } page)
            {
                Describe(page, sb, line == null ? indent : indent + "  ");
                return;
            }
            if (view is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                    Describe(g.GetChildAt(i), sb, line == null ? indent : indent + "  ");
        }

        /// <summary>The page a pager shows; the others are off the screen.</summary>
        static View CurrentPage(View view) => view switch
        {
            AndroidX.ViewPager2.Widget.ViewPager2 p => (p.GetChildAt(0) as ViewGroup)?.GetChildAt(p.CurrentItem),
            AndroidX.ViewPager.Widget.ViewPager p => p.GetChildAt(p.CurrentItem),
            _ => null,
        };

        static string Line(View view)
        {
            var name = IdName(view.Id);
            var text = view switch { TextView tv => tv.Text, Google.Android.Material.Slider.BaseSlider slider => slider.Label, _ => null };
            if (name == null && string.IsNullOrEmpty(text))
                return null;
            var sb = new StringBuilder((name ?? "-") + ": " + view.GetType().Name);
            if (!string.IsNullOrEmpty(text))
                sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            if (view is CompoundButton { Checked: true } or Google.Android.Material.Button.MaterialButton { Checkable: true, Checked: true })
                sb.Append(" (checked)");
            if (view is Google.Android.Material.Slider.BaseSlider bar)
                sb.Append($" ({bar.Value:0.##} of {bar.ValueFrom:0.##}..{bar.ValueTo:0.##})");
            if (Jvm.JavaObject.Of(view) is Jvm.JavaView && view.Resources.DisplayMetrics.Density is var density)
                sb.Append($" {view.Width / density:0}x{view.Height / density:0}dp");
            if (finger.View == view)
                sb.Append($" (finger at {finger.X},{finger.Y})");
            if (!view.Enabled)
                sb.Append(" (disabled)");
            return sb.ToString();
        }

        /// <summary>A list item as one line: the texts of its visible views.</summary>
        static string ItemText(View item)
        {
            var texts = new List<string>();
            void Walk(View v)
            {
                if (v == null || v.Visibility != ViewStates.Visible)
                    return;
                if (v is TextView tv && !string.IsNullOrEmpty(tv.Text))
                    texts.Add(tv.Text.Replace("\n", " ") + (v is CompoundButton { Checked: true } ? " (checked)" : ""));
                else if (v is CompoundButton { Checked: true })
                    texts.Add("(checked)");
                if (v is ViewGroup g)
                    for (int i = 0; i < g.ChildCount; i++)
                        Walk(g.GetChildAt(i));
            }
            Walk(item);
            return string.Join(" | ", texts);
        }
    }
}
