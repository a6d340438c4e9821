/*
 * Event data for a purchase update, carrying only whether the item is bought.
 */
using System;
using Xamarin.Android.Net;
using Android.Runtime;
using Java.Util;
namespace MeltaRo
{
    public class PurchasesUpdatedEventArgs : EventArgs
    {
        public bool IsBought { get; set; }
    }
}
