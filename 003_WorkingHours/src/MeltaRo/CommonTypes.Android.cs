/*
 * Defines an exception that keeps a caller-supplied HResult code with its message, and a click
 * listener that lets a C# delegate stand in for Android's Java click interface.
 */
using Android.OS;
using App = Android.App;
using IOnClickListener = Android.Views.View.IOnClickListener;
using Android.Views;
using Android.Graphics;
using Android.Runtime;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Content;
using Android.Content.Res;
using Android.Provider;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.Hardware;
using System;
using AS = AndroidX.AppCompat.Content.Res.AppCompatResources;
namespace MeltaRo
{
    internal sealed class SyncWebDavException : Exception
    {
        public SyncWebDavException(string msg, int hresult) : base(msg)
        {
            HResult = hresult;
        }
    }

    /// <summary>
    /// Deriving from Java.Lang.Object lets Android hold this as a Java listener; each click runs
    /// the callback and ignores the clicked view.
    /// </summary>
    internal sealed class DefaultClickListener(Action callback) : Java.Lang.Object, IOnClickListener
    {
        private readonly Action clickCallback = callback;
        public void OnClick(View v) => clickCallback();
    }
}
