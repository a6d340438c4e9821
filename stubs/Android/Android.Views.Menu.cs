// Stands in for the menus of Android.Views: IMenu, IMenuItem and ISubMenu with the menu that keeps
// them (as the framework's MenuBuilder), and MenuInflater, which reads Resources/menu/NAME.xml.
// A click on an item is delivered by the menu's owner (activity, toolbar, popup) through Callback.
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Java.Lang;

namespace Android.Views
{
    public enum ShowAsAction
    {
        Never = 0,
        IfRoom = 1,
        Always = 2,
        WithText = 4,
        CollapseActionView = 8,
    }

    [Flags]
    public enum MenuPerformFlags
    {
        None = 0,
        PerformNoClose = 1,
    }

    public interface IMenu : IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, ICharSequence title);
        IMenuItem Add(int groupId, int itemId, int order, int titleRes);
        ISubMenu AddSubMenu(int groupId, int itemId, int order, ICharSequence title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        void RemoveItem(int id);
        void Clear();
        void SetGroupVisible(int group, bool visible);
        void SetGroupCheckable(int group, bool checkable, bool exclusive);
        /// <summary>Clicks the item with the id, as picking it on screen does.</summary>
        bool PerformIdentifierAction(int id, MenuPerformFlags flags);
    }

    public interface ISubMenu : IMenu
    {
        IMenuItem Item { get; }
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        int GroupId { get; }
        int Order { get; }
        ICharSequence TitleFormatted { get; }
        Drawable Icon { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        bool IsCheckable { get; }
        bool IsChecked { get; }
        bool HasSubMenu { get; }
        ISubMenu SubMenu { get; }
        ShowAsAction ShowAsAction { get; }
        IMenuItem SetTitle(ICharSequence title);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetIconTintList(ColorStateList tint);
        IMenuItem SetIconTintMode(PorterDuff.Mode tintMode);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetCheckable(bool checkable);
        IMenuItem SetChecked(bool @checked);
        void SetShowAsAction(ShowAsAction actionEnum);
    }

    public static class IMenuExtensions
    {
        public static IMenuItem Add(this IMenu menu, int groupId, int itemId, int order, string title) => menu.Add(groupId, itemId, order, new Java.Lang.String(title));
        public static ISubMenu AddSubMenu(this IMenu menu, int groupId, int itemId, int order, string title) => menu.AddSubMenu(groupId, itemId, order, new Java.Lang.String(title));
    }

    public static class IMenuItemExtensions
    {
        public static IMenuItem SetTitle(this IMenuItem item, string title) => item.SetTitle(new Java.Lang.String(title));
    }

    /// <summary>A menu: its items in order; a click on one goes to Callback, which the owner sets.</summary>
    internal class MenuBuilder(Context context) : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItemImpl> items = new();
        Func<IMenuItem, bool> callback;

        internal Context Context => context;

        /// <summary>Where the owner (activity, toolbar, popup ...) takes a clicked item; a submenu asks its parent's.</summary>
        internal virtual Func<IMenuItem, bool> Callback { get => callback; set => callback = value; }

        public IMenuItem Add(int groupId, int itemId, int order, ICharSequence title)
        {
            var item = new MenuItemImpl(this, groupId, itemId, order, title?.ToString());
            int i = items.FindLastIndex(x => x.Order <= order);
            items.Insert(i + 1, item);
            return item;
        }

        public IMenuItem Add(int groupId, int itemId, int order, int titleRes) => Add(groupId, itemId, order, new Java.Lang.String(context.GetString(titleRes)));

        public ISubMenu AddSubMenu(int groupId, int itemId, int order, ICharSequence title)
        {
            var item = (MenuItemImpl)Add(groupId, itemId, order, title);
            item.subMenu = new SubMenuBuilder(this, item);
            return item.subMenu;
        }

        public IMenuItem FindItem(int id)
        {
            foreach (var item in items)
            {
                if (item.ItemId == id)
                    return item;
                if (item.subMenu?.FindItem(id) is { } found)
                    return found;
            }
            return null;
        }

        public IMenuItem GetItem(int index) => items[index];

        public int Size() => items.Count;

        /// <summary>
        /// This removes every item with the id, whereas Android removes only the first match.
        /// </summary>
        public void RemoveItem(int id) => items.RemoveAll(i => i.ItemId == id);

        public void Clear() => items.Clear();

        public void SetGroupVisible(int group, bool visible)
        {
            foreach (var item in items.Where(i => i.GroupId == group))
                item.SetVisible(visible);
        }

        public void SetGroupCheckable(int group, bool checkable, bool exclusive)
        {
            foreach (var item in items.Where(i => i.GroupId == group))
            {
                item.SetCheckable(checkable);
                item.exclusive = exclusive;
            }
        }

        public bool PerformIdentifierAction(int id, MenuPerformFlags flags) => FindItem(id) is MenuItemImpl item && PerformItemAction(item);

        /// <summary>Clicks the item: a disabled one does nothing; else the owner's callback gets it.</summary>
        internal bool PerformItemAction(IMenuItem item) => item.IsEnabled && (Callback?.Invoke(item) ?? false);
    }

    internal sealed class SubMenuBuilder(MenuBuilder parent, MenuItemImpl item) : MenuBuilder(parent.Context), ISubMenu
    {
        public IMenuItem Item => item;

        internal override Func<IMenuItem, bool> Callback { get => parent.Callback; set => parent.Callback = value; }
    }

    internal sealed class MenuItemImpl(MenuBuilder menu, int groupId, int itemId, int order, string title) : Java.Lang.Object, IMenuItem
    {
        internal SubMenuBuilder subMenu;
        internal bool exclusive;
        int iconRes;
        bool visible = true, enabled = true, checkable, @checked;

        public int ItemId => itemId;
        public int GroupId => groupId;
        public int Order => order;
        public string Title => title;
        public ICharSequence TitleFormatted => title == null ? null : new Java.Lang.String(title);
        public Drawable Icon => iconRes == 0 ? null : menu.Context.Resources.GetDrawable(iconRes, null);
        public int IconRes => iconRes;
        public ColorStateList IconTintList { get; private set; }
        public PorterDuff.Mode IconTintMode { get; private set; }
        public bool IsVisible => visible;
        public bool IsEnabled => enabled;
        public bool IsCheckable => checkable;
        public bool IsChecked => @checked;
        public bool HasSubMenu => subMenu != null;
        public ISubMenu SubMenu => subMenu;
        public ShowAsAction ShowAsAction { get; private set; }

        public IMenuItem SetTitle(ICharSequence newTitle)
        {
            title = newTitle?.ToString();
            return this;
        }

        public IMenuItem SetIcon(int iconRes)
        {
            this.iconRes = iconRes;
            return this;
        }

        public IMenuItem SetIconTintList(ColorStateList tint)
        {
            IconTintList = tint;
            return this;
        }

        public IMenuItem SetIconTintMode(PorterDuff.Mode tintMode)
        {
            IconTintMode = tintMode;
            return this;
        }

        public IMenuItem SetVisible(bool visible)
        {
            this.visible = visible;
            return this;
        }

        public IMenuItem SetEnabled(bool enabled)
        {
            this.enabled = enabled;
            return this;
        }

        public IMenuItem SetCheckable(bool checkable)
        {
            this.checkable = checkable;
            return this;
        }

        /// <summary>Checks the item; in an exclusive (single choice) group the others are unchecked.</summary>
        public IMenuItem SetChecked(bool @checked)
        {
            if (@checked && exclusive)
                foreach (var other in menu.items.Where(i => i.GroupId == groupId && i.exclusive))
                    other.@checked = false;
            this.@checked = @checked;
            return this;
        }

        public void SetShowAsAction(ShowAsAction actionEnum) => ShowAsAction = actionEnum;

        public override string ToString() => title;
    }

    /// <summary>Reads a menu resource into a menu: items, groups and submenus with their attributes.</summary>
    public class MenuInflater(Context context) : Java.Lang.Object
    {
        public virtual void Inflate(int menuRes, IMenu menu)
        {
            var file = Resources.File(menuRes) ?? throw new Resources.NotFoundException("Resource ID #0x" + menuRes.ToString("x"));
            Fill(XDocument.Load(file).Root!, menu, 0);
        }

        void Fill(XElement parent, IMenu menu, int groupId)
        {
            foreach (var e in parent.Elements())
            {
                string A(string name) => (string)e.Attribute(XName.Get(name, LayoutInflater.AndroidNs));
                bool Flag(string name, bool fallback) => A(name) is { } v ? v == "true" : fallback;
                int id = A("id") is { } idRef ? LayoutInflater.ResId(idRef) : 0;
                if (e.Name.LocalName == "group")
                {
                    // A group's android:enabled is not read here, while Android applies it to the
                    // group's items.
                    Fill(e, menu, id);
                    if (A("checkableBehavior") is "single" or "all")
                        menu.SetGroupCheckable(id, true, A("checkableBehavior") == "single");
                    if (!Flag("visible", true))
                        menu.SetGroupVisible(id, false);
                    continue;
                }
                if (e.Name.LocalName != "item")
                    continue;
                var title = new Java.Lang.String(LayoutInflater.Text(A("title")));
                int order = int.TryParse(A("orderInCategory"), out var o) ? o : 0;
                var sub = e.Element("menu");
                var item = sub != null ? menu.AddSubMenu(groupId, id, order, title).Item : menu.Add(groupId, id, order, title);
                if (A("icon") is { } icon)
                    item.SetIcon(LayoutInflater.ResId(icon));
                item.SetVisible(Flag("visible", true)).SetEnabled(Flag("enabled", true)).SetCheckable(Flag("checkable", false)).SetChecked(Flag("checked", false));
                var show = (string)e.Attribute(XName.Get("showAsAction", LayoutInflater.AppNs)) ?? A("showAsAction");
                if (show != null)
                    item.SetShowAsAction(show.Split('|').Aggregate(ShowAsAction.Never, (f, s) => f | s switch
                    {
                        "ifRoom" => ShowAsAction.IfRoom, "always" => ShowAsAction.Always, "withText" => ShowAsAction.WithText,
                        "collapseActionView" => ShowAsAction.CollapseActionView, _ => ShowAsAction.Never,
                    }));
                if (sub != null)
                    Fill(sub, item.SubMenu, 0);
            }
        }
    }
}
