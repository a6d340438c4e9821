/*
 * Holds one tag row, showing the tag's text and tinting its icon with the tag's colour.
 */
using Android.Graphics;
using AndroidX.RecyclerView.Widget;

namespace WorkingHours;

sealed class TagViewHolder : RecyclerView.ViewHolder {
    TextView TextView { get; set; }
    ImageView TagIcon { get; set; }

    public TagViewHolder(View itemView, Action<View, int> onClick) : base(itemView) {
        TextView = itemView.FindViewById<TextView>(global::Android.Resource.Id.Text1)!;
        TagIcon = itemView.FindViewById<ImageView>(Resource.Id.tagIcon)!;
        // BindingAdapterPosition is read when the click happens rather than at construction, so
        // the index follows rebinding; it is -1 while the holder is unbound.
        itemView.FindViewById(Resource.Id.framelayout)!.Click += (sender, e) => onClick(itemView, BindingAdapterPosition);
    }

    public void SetItem(Tag tag) {
        TextView.Text = tag.Value;
        TagIcon.SetColorFilter(tag.PlatformColor);
    }
}
