/*
 * Shows an observable list of tags in a RecyclerView: each row is inflated from tag_item and given
 * the shared click callback, then bound to the tag at its position.
 */
using Android.Graphics;
using AndroidX.RecyclerView.Widget;
using System.Collections.ObjectModel;

namespace WorkingHours;

sealed class TagAdapter(ObservableCollection<Tag> items, Action<View, int> onClick) : RecyclerView.Adapter() {
    readonly ObservableCollection<Tag> tags = items;
    readonly Action<View, int> onItemClick = onClick;

    public override int ItemCount => tags.Count;

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup? parent, int viewType) => new TagViewHolder(LayoutInflater.From(parent!.Context)!.Inflate(Resource.Layout.tag_item, parent, false)!, onItemClick);
    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) => (holder as TagViewHolder)!.SetItem(tags[position]);
}
