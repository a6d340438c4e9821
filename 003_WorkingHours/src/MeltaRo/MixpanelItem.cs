/*
 * Carries one event for sending: its name, written as JSON "event", and its property map.
 */
using System.Text.Json.Serialization;

namespace MeltaRo;

sealed class MixpanelItem
{
	[JsonPropertyName("event")]
	public string _event { get; set; }
	public Dictionary<string, object> properties { get; set; }
}
