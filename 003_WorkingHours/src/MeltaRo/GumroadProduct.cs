using Android.Content;
using Google.Android.Play.Core.Review;
using System;

namespace MeltaRo;

/// <summary>
/// Wrapper around a Gumroad product
/// </summary>
internal sealed class GumroadProduct(string permalink, string product_id)
{
    #region fields

    private readonly string _permalink = permalink;

    #endregion
    #region properties

    /// <summary>
    /// Product identifier at Gumroad, used to identify the transaction.
    /// </summary>
    public string Product_Id { get; set; } = product_id;

    /// <returns>The Uri to the product info page</returns>
    public string Link => "https://store.example/l/" + _permalink;

    #endregion
    #region Methods

    /// <summary>
    /// Opens the store page for this product's permalink.
    /// </summary>
    public void OpenPage() => Tools.LaunchUri(Link);

    #endregion
}
