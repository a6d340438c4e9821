/*
 * Base for recycler adapters that raises ItemClick and ItemLongClick. Subclasses call OnClick or
 * OnLongClick with the tapped view and its adapter position.
 */
using System;
using AndroidX.RecyclerView.Widget;
using Android.Views;

namespace MeltaRo
{
    public class RecyclerClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
    public abstract class BaseRecycleViewAdapter : RecyclerView.Adapter
    {
        public event EventHandler<RecyclerClickEventArgs> ItemClick;
        public event EventHandler<RecyclerClickEventArgs> ItemLongClick;

        protected void OnClick(RecyclerClickEventArgs args)
        {
            // A position equal to RecyclerView.NoPosition raises nothing, so handlers never
            // receive it.
            if (args.Position != RecyclerView.NoPosition)
                ItemClick?.Invoke(this, args);
        }

        protected void OnLongClick(RecyclerClickEventArgs args)
        {
            if (args.Position != RecyclerView.NoPosition)
                ItemLongClick?.Invoke(this, args);
        }
    }
}
