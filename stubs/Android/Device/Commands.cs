// The device's touch: commands read one a line (from a terminal or a pipe), views named by their
// resource id name. tap ID [N], longtap ID, type ID TEXT, item LIST N [ID], longitem LIST N, menu ITEM,
// back, dialog positive|negative|neutral, choose N, date YYYY-MM-DD, time HH:MM, slide ID VALUE,
// touch ID X Y, lift, drag LIST N M, nav, endicon ID, png ID FILE, screen, wait SECONDS, quit; from outside
// the app (Outside.cs, HomeScreen.cs): intent, open, broadcast, install, home, launch, notifications,
// notification, widget add|tap, shortcuts, shortcut, job, pick;
// location LAT LON, maptap LAT LON, nfc blank|readonly|mime TYPE TEXT|uri URI|again, calendar add NAME,
// event CALENDAR "TITLE" START END [allday], browse URL.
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
            // The first screen shows once the start has settled: what the app loads in the background comes first.
            Main.WaitIdle();
            Thread.Sleep(1000);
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
            var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string Arg(int i) => i < parts.Length ? parts[i] : throw new CommandException($"{parts[0]}: missing argument");
            // The text from argument i on, as typed.
            string Rest(int i) => System.Text.RegularExpressions.Regex.Match(line.Trim(), @"^(\S+\s+){" + i + @"}(.*)$").Groups[2].Value;
            switch (parts[0])
            {
                case "tap": OnMain(() => Visible(parts.Length > 2 ? Child(Arg(1), Number(Arg(2))) : Find(Arg(1))).PerformClick()); break;
                case "longtap": OnMain(() => Visible(Find(Arg(1))).PerformLongClick()); break;
                case "type":
                    OnMain(() =>
                    {
                        var edit = Find(Arg(1)) as TextView ?? throw new CommandException(Arg(1) + " is no text field");
                        edit.RequestFocus();
                        // The text as typed after one space, spaces included (a text of spaces is typed too); a field that
                        // takes only some characters (a digits key listener) drops the others as they are typed.
                        var typed = System.Text.RegularExpressions.Regex.Match(line, @"^\s*\S+\s+\S+ (.*)$").Groups[1].Value;
                        edit.Text = edit.KeyListener is Android.Text.Method.DigitsKeyListener digits ? string.Concat(typed.Where(digits.Accepted.Contains)) : typed;
                    });
                    break;
                case "item": OnMain(() => Item(Arg(1), Number(Arg(2)), false, parts.Length > 3 ? Arg(3) : null)); break;
                case "longitem": OnMain(() => Item(Arg(1), Number(Arg(2)), true, null)); break;
                case "menu": OnMain(() => Menu(Rest(1).Length > 0 ? Rest(1) : Arg(1))); break;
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
                case "date":
                    OnMain(() =>
                    {
                        var day = DateTime.TryParseExact(Arg(1), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d) ? d
                            : throw new CommandException("not a date: " + Arg(1));
                        if (!Picker<Google.Android.Material.DatePicker.MaterialDatePicker>().Select(day))
                            throw new CommandException("the picker does not offer " + Arg(1));
                    });
                    break;
                case "time":
                    OnMain(() =>
                    {
                        if (!TimeSpan.TryParseExact(Arg(1), @"h\:mm", System.Globalization.CultureInfo.InvariantCulture, out var t)
                            || !Picker<Google.Android.Material.TimePicker.MaterialTimePicker>().SetTime(t.Hours, t.Minutes))
                            throw new CommandException("not a time of day: " + Arg(1));
                    });
                    break;
                case "touch":
                    OnMain(() =>
                    {
                        Traverse();
                        var (view, x, y) = (Visible(Find(Arg(1))), Number(Arg(2)), Number(Arg(3)));
                        // The finger stays down until lift; a touch of the same view moves it, of another lifts it first.
                        bool held = finger.View == view;
                        if (!held)
                            Lift();
                        if (!Finger(view, held ? MotionEventActions.Move : MotionEventActions.Down, x, y) && !held)
                            throw new CommandException(Arg(1) + " takes no touch");
                        finger = (view, x, y);
                    });
                    break;
                case "lift":
                    OnMain(() =>
                    {
                        if (finger.View == null)
                            throw new CommandException("no finger is on the screen");
                        Lift();
                    });
                    break;
                case "drag":
                    OnMain(() => Item(Arg(1), Number(Arg(2)), true, null));
                    Main.WaitIdle();
                    OnMain(() => Drop(Arg(1), Number(Arg(3))));
                    break;
                case "nav":
                    OnMain(() => Visible(Roots().SelectMany(Shown).OfType<AndroidX.AppCompat.Widget.Toolbar>().Select(t => t.NavigationButton)
                        .FirstOrDefault(b => b.Visibility == ViewStates.Visible) ?? throw new CommandException("no navigation button on the screen")).PerformClick());
                    break;
                case "png":
                    OnMain(() =>
                    {
                        Traverse();
                        WritePng(Find(Arg(1)), Path.GetFullPath(Rest(2).Length > 0 ? Rest(2) : throw new CommandException("png: missing argument")));
                    });
                    break;
                case "endicon":
                    OnMain(() =>
                    {
                        var view = Find(Arg(1));
                        while (view != null && view is not Google.Android.Material.TextField.TextInputLayout)
                            view = view.Parent as View;
                        if (!((Google.Android.Material.TextField.TextInputLayout)view)?.ClickEndIcon() ?? true)
                            throw new CommandException(Arg(1) + " shows no end icon");
                    });
                    break;
                case "location": GoTo(Arg(1), Arg(2)); break;
                case "maptap": TapMap(Arg(1), Arg(2)); break;
                case "nfc": HoldTag(Arg(1), Rest(2) is { Length: > 0 } tag ? tag : null); break;
                case "calendar": AddCalendar(Arg(1), Rest(2)); break;
                case "event": AddEvent(Arg(1), Rest(2)); break;
                case "browse": Browse(Arg(1)); break;
                case "screen": break;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.TryParse(Arg(1), System.Globalization.CultureInfo.InvariantCulture, out var s) ? s : throw new CommandException("not a number: " + Arg(1)))); break;
                case "intent": OnMain(() => IntentCommand(Arg(1), Rest(2))); break;
                case "open": OnMain(() => OpenCommand(Arg(1))); break;
                case "broadcast": BroadcastCommand(Arg(1), Rest(2)); break;
                case "install": Install(Arg(1), Words(Rest(2))); break;
                case "home": OnMain(Home); break;
                case "launch": OnMain(() => LaunchCommand(parts.ElementAtOrDefault(1))); break;
                case "notifications": NotificationsCommand(); break;
                case "notification": OnMain(() => TapNotification(Number(Arg(1)), Rest(2) is { Length: > 0 } target ? target : null)); break;
                case "widget" when Arg(1) == "add": OnMain(() => AddWidgetCommand(Number(Arg(2)))); break;
                case "widget" when Arg(1) == "tap": OnMain(() => TapWidget(Words(Rest(2)))); break;
                case "shortcuts": ShortcutsCommand(); break;
                case "shortcut": OnMain(() => ShortcutCommand(Arg(1))); break;
                case "job": OnMain(() => JobCommand(Number(Arg(1)))); break;
                case "pick": OnMain(() => PickCommand(Rest(1))); break;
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

        /// <summary>The view the finger is held on (touch) and where, in dp.</summary>
        static (View View, int X, int Y) finger;

        /// <summary>The finger's action reaches the view at (x, y) dp; true when the view takes it.</summary>
        static bool Finger(View view, MotionEventActions action, int x, int y)
        {
            float density = view.Resources.DisplayMetrics.Density;
            return view.DispatchTouchEvent(new MotionEvent(action, x * density, y * density));
        }

        /// <summary>The held finger, if any, lifts where it is.</summary>
        static void Lift()
        {
            var (view, x, y) = finger;
            finger = default;
            if (view != null)
                Finger(view, MotionEventActions.Up, x, y);
        }

        static int Number(string text) => int.TryParse(text, out var n) ? n : throw new CommandException("not a number: " + text);

        /// <summary>The shown view with that id: in the top dialog if one is open, else in the top activity.</summary>
        static View Find(string name)
        {
            int id = IdOf(name);
            if (id == 0)
                throw new CommandException("no id " + name);
            if (Top is not { started: true } || PendingPick != null)
                throw new CommandException("the app is not on the screen");
            return Roots().SelectMany(Shown).FirstOrDefault(v => v.Id == id) ?? throw new CommandException(name + " is not on the screen");
        }

        /// <summary>The window a finger reaches: the top dialog, which is modal, else the top activity.</summary>
        static IEnumerable<View> Roots() => new[] { Dialogs.LastOrDefault()?.Window.DecorView ?? Top?.Window.DecorView }.Where(r => r != null);

        /// <summary>The view and its shown descendants, in order; of a pager only the current page.</summary>
        static IEnumerable<View> Shown(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                yield break;
            yield return view;
            var children = CurrentPage(view) is { } page ? [page]
                : view is ViewGroup g ? Enumerable.Range(0, g.ChildCount).Select(g.GetChildAt) : [];
            foreach (var child in children)
                foreach (var v in Shown(child))
                    yield return v;
        }

        /// <summary>Child N of the view: a view with no id or text, such as a palette's colour button.</summary>
        static View Child(string name, int n) => (Find(name) as ViewGroup)?.GetChildAt(n) ?? throw new CommandException($"{name} has no child {n}");

        /// <summary>The field whose drop-down list is open, the top window's first.</summary>
        static AutoCompleteTextView OpenDropDown() => Roots().SelectMany(Shown).OfType<AutoCompleteTextView>().FirstOrDefault(f => f.IsPopupShowing);

        /// <summary>The picker whose dialog is on top.</summary>
        static T Picker<T>() where T : class => Dialogs.LastOrDefault()?.owner as T ?? throw new CommandException("no such picker is open");

        /// <summary>The dragged item (a long press started the drag) is dropped at the position.</summary>
        static void Drop(string list, int position)
        {
            var recycler = Find(list) as RecyclerView ?? throw new CommandException(list + " is no list");
            if (!recycler.decorations.OfType<ItemTouchHelper>().Any(h => h.Drop(position)))
                throw new CommandException(list + "'s items cannot be dragged");
        }

        static View Visible(View view) => view.Enabled ? view : throw new CommandException(IdName(view.Id) + " is disabled");

        /// <summary>Taps (or long-presses) item N of a list, tab row or open drop-down, or the view with the id inside the item.</summary>
        static void Item(string list, int n, bool longPress, string inside)
        {
            var view = Find(list);
            if (view is AutoCompleteTextView { IsPopupShowing: true } field)
            {
                view = field.DropDownList;
                if (inside == null)
                {
                    Complete(field, n);
                    return;
                }
            }
            if (inside != null)
            {
                var row = (view as ViewGroup)?.GetChildAt(n) ?? throw new CommandException($"{list} has no item {n}");
                Visible(Shown(row).FirstOrDefault(v => v.Id == IdOf(inside)) ?? throw new CommandException($"item {n} has no {inside}")).PerformClick();
                return;
            }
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
            var menus = Popups.ToList().AsEnumerable().Reverse().Concat(Menus(Top is { started: true } && PendingPick == null ? Top.Window.DecorView : null));
            foreach (var menu in menus)
                for (int i = 0; i < menu.Size(); i++)
                {
                    var item = menu.GetItem(i);
                    if (item.IsVisible && (IdName(item.ItemId) == name || string.Equals(item.TitleFormatted?.ToString(), name, StringComparison.OrdinalIgnoreCase)))
                    {
                        Pick(menu, item);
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

        /// <summary>Clicks the menu's item; a popup closes, and an item with a submenu opens the submenu as a popup.</summary>
        static void Pick(IMenu menu, IMenuItem item)
        {
            ((Android.Views.MenuBuilder)menu).PerformItemAction(item);
            Popups.Remove(menu);
            if (item.HasSubMenu)
                Popups.Add(item.SubMenu);
        }

        /// <summary>Completes the field with row N of its open drop-down, as a tap on the row does.</summary>
        static void Complete(AutoCompleteTextView field, int n)
        {
            if (n < 0 || n >= field.Adapter.Count)
                throw new CommandException("the list has no row " + n);
            field.ListSelection = n;
            field.PerformCompletion();
        }

        /// <summary>Picks row N of the open drop-down, else item N of the top dialog's list, else of the open popup menu.</summary>
        static void Choose(int n)
        {
            if (OpenDropDown() is { } field)
            {
                Complete(field, n);
                return;
            }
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
                Pick(popup, items[n]);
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
