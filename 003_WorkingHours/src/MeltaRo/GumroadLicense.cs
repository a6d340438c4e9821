/*
 * Holds a license check result: a success flag, message, use count and the purchase, with buyer
 * email, quantity, sale time, key, refund and chargeback flags and optional subscription end,
 * cancel and failure times.
 */
namespace MeltaRo;

sealed class GumroadPurchase
{
	public string email { get; set; }
	public int quantity { get; set; }
	public DateTime sale_timestamp { get; set; }
	public string license_key { get; set; }
	public bool refunded { get; set; }
	public bool chargebacked { get; set; }
	public DateTime? subscription_ended_at { get; set; }
	public DateTime? subscription_cancelled_at { get; set; }
	public DateTime? subscription_failed_at { get; set; }
}

sealed class GumroadLicense
{
	public bool success { get; set; }
	public string message { get; set; }
	public int uses { get; set; }
	public GumroadPurchase purchase { get; set; }
}
