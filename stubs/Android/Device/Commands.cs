// The device's touch: commands read one a line (from a terminal or a pipe), views named by their
// resource id name. tap ID, longtap ID, type ID TEXT, item LIST N, longitem LIST N, menu ITEM, back,
// dialog positive|negative|neutral, choose N, slide ID VALUE, screen, wait SECONDS, quit.
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Device
{
    /// <summary>A command the device cannot carry out (no such view, no open dialog, a bad argument); the app is not involved.</summary>
    public sealed class CommandException(string message) : Exception(message);

    public static partial class Device
    {
        /// <summary>Reads commands until quit or the end of the input, printing the screen after each.</summary>
        public static void RunCommands(TextReader input)
        {
            Main.WaitIdle();
            PrintScreen();
            while (input.ReadLine() is { } line)
            {
                if (line.Trim() == "quit")
                    break;
                if (line.Trim().Length == 0)
                    continue;
                try
                {
                    Run(line);
                    PrintScreen();
                }
                catch (CommandException e)
                {
                    Print("? " + e.Message);
                }
            }
        }

        /// <summary>Carries out one command and waits until the device is idle again.</summary>
        public static void Run(string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string Arg(int i) => i < parts.Length ? parts[i] : throw new CommandException($"{parts[0]}: missing argument");
            switch (parts[0])
            {
                case "tap": OnMain(() => Visible(Find(Arg(1))).PerformClick()); break;
                case "longtap": OnMain(() => Visible(Find(Arg(1))).PerformLongClick()); break;
                case "type":
                    OnMain(() =>
                    {
                        var edit = Find(Arg(1)) as TextView ?? throw new CommandException(Arg(1) + " is no text field");
                        edit.RequestFocus();
                        edit.Text = parts.Length > 2 ? parts[2] : "";
                    });
                    break;
                case "item": OnMain(() => Item(Arg(1), Number(Arg(2)), false)); break;
                case "longitem": OnMain(() => Item(Arg(1), Number(Arg(2)), true)); break;
                case "menu": OnMain(() => Menu(Arg(1))); break;
                case "back":
                    if (Popups.LastOrDefault() is { } popup)
                        Popups.Remove(popup);
                    else
                        Back();
                    break;
                case "dialog":
                    OnMain(() =>
                    {
                        var button = Arg(1) switch { "positive" => "button1", "negative" => "button2", "neutral" => "button3", var b => throw new CommandException("dialog " + b) };
                        var dialog = Dialogs.LastOrDefault() ?? throw new CommandException("no dialog is open");
                        Visible(dialog.Window.DecorView.FindViewById(IdOf(button)) ?? throw new CommandException("the dialog has no " + Arg(1) + " button")).PerformClick();
                    });
                    break;
                case "slide":
                    OnMain(() => (Visible(Find(Arg(1))) as Google.Android.Material.Slider.BaseSlider ?? throw new CommandException(Arg(1) + " is no slider"))
                        .Slide(float.TryParse(Arg(2), System.Globalization.CultureInfo.InvariantCulture, out var to) ? to : throw new CommandException("not a number: " + Arg(2))));
                    break;
                case "choose": OnMain(() => Choose(Number(Arg(1)))); break;
                case "browse": Browse(Arg(1)); break;
                case "screen": break;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.TryParse(Arg(1), System.Globalization.CultureInfo.InvariantCulture, out var s) ? s : throw new CommandException("not a number: " + Arg(1)))); break;
                default: throw new CommandException("unknown command " + parts[0]);
            }
            Main.WaitIdle();
        }

        /// <summary>Runs the finger's action on the main thread; what the app throws there is its crash, as on a phone.</summary>
        static void OnMain(Action action) => Main.Invoke(() =>
        {
            try { action(); }
            catch (Exception e) when (e is not CommandException) { ReportCrash(e); }
        });

        static int Number(string text) => int.TryParse(text, out var n) ? n : throw new CommandException("not a number: " + text);

        /// <summary>The shown view with that id: in the top dialog first, else in the top activity.</summary>
        static View Find(string name)
        {
            int id = IdOf(name);
            if (id == 0)
                throw new CommandException("no id " + name);
            var roots = Dialogs.Reverse().Select(d => d.Window.DecorView).Append(Top?.Window.DecorView).Where(r => r != null);
            return roots.Select(r => Search(r, id)).FirstOrDefault(v => v != null) ?? throw new CommandException(name + " is not on the screen");
        }

        static View Search(View view, int id)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                return null;
            if (view.Id == id)
                return view;
            if (CurrentPage(view) is { } page)
                return Search(page, id);
            if (view is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                    if (Search(g.GetChildAt(i), id) is { } found)
                        return found;
            return null;
        }

        static View Visible(View view) => view.Enabled ? view : throw new CommandException(IdName(view.Id) + " is disabled");

        static void Item(string list, int n, bool longPress)
        {
            var view = Find(list);
            if (view is AdapterView adapterView)
            {
                var child = adapterView.GetChildAt(n) ?? throw new CommandException($"{list} has no item {n}");
                if (longPress)
                    child.PerformLongClick();
                else
                    adapterView.PerformItemClick(child, n, adapterView.RawAdapter.GetItemId(n));
                return;
            }
            if (view is Google.Android.Material.Tabs.TabLayout tabs)
            {
                (tabs.GetTabAt(n) ?? throw new CommandException($"{list} has no tab {n}")).Select();
                return;
            }
            var item = (view as RecyclerView ?? throw new CommandException(list + " is no list")).GetChildAt(n) ?? throw new CommandException($"{list} has no item {n}");
            if (longPress)
                item.PerformLongClick();
            else
                item.PerformClick();
        }

        /// <summary>Picks a menu item by id name or title: of the open popup, else of the screen's toolbars and drawer.</summary>
        static void Menu(string name)
        {
            var menus = Popups.ToList().AsEnumerable().Reverse().Concat(Menus(Top?.Window.DecorView));
            foreach (var menu in menus)
                for (int i = 0; i < menu.Size(); i++)
                {
                    var item = menu.GetItem(i);
                    if (item.IsVisible && (IdName(item.ItemId) == name || string.Equals(item.TitleFormatted?.ToString(), name, StringComparison.OrdinalIgnoreCase)))
                    {
                        if (!((Android.Views.MenuBuilder)menu).PerformItemAction(item))
                            Popups.Remove(menu);
                        return;
                    }
                }
            throw new CommandException("no menu item " + name);
        }

        static IEnumerable<IMenu> Menus(View view)
        {
            if (view == null || view.Visibility == ViewStates.Gone)
                yield break;
            if (view is AndroidX.AppCompat.Widget.Toolbar t)
                yield return t.Menu;
            if (view is Google.Android.Material.Navigation.NavigationView n)
                yield return n.Menu;
            if (view is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                    foreach (var m in Menus(g.GetChildAt(i)))
                        yield return m;
        }

        /// <summary>Picks item N of the top dialog's list, else of the open popup menu.</summary>
        static void Choose(int n)
        {
            if (Dialogs.LastOrDefault() is { } dialog && FirstOf<ListView>(dialog.Window.DecorView) is { } list)
            {
                list.PerformItemClick(list.GetChildAt(n) ?? throw new CommandException("the dialog has no item " + n), n, list.RawAdapter.GetItemId(n));
                return;
            }
            if (Popups.LastOrDefault() is { } popup)
            {
                var items = Enumerable.Range(0, popup.Size()).Select(popup.GetItem).Where(i => i.IsVisible).ToList();
                if (n >= items.Count)
                    throw new CommandException("the menu has no item " + n);
                if (!((Android.Views.MenuBuilder)popup).PerformItemAction(items[n]))
                    Popups.Remove(popup);
                return;
            }
            throw new CommandException("nothing to choose from");
        }

        static T FirstOf<T>(View view) where T : View
        {
            if (view is T found && view.Visibility == ViewStates.Visible)
                return found;
            if (view is ViewGroup g && view.Visibility == ViewStates.Visible)
                for (int i = 0; i < g.ChildCount; i++)
                    if (FirstOf<T>(g.GetChildAt(i)) is { } t)
                        return t;
            return null;
        }
    }
}
