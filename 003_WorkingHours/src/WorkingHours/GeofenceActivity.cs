/*
 * Lets the user pick a geofence centre and radius on a Google map and stores them in Settings on
 * save. The marker can be placed by tapping, by a Places autocomplete search or from device
 * location. Each of these goes through SetMarkerLocation, which moves the marker and redraws the
 * radius circle via DrawCircle; dragging redraws the circle directly. Text edits reset a delayer
 * whose callback queries autocomplete biased to the visible map area, and picking a suggestion
 * fetches that place's location. Most handlers do nothing useful until OnMapReady has set
 * googleMap and marker.
 */
using Android.Content;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Locations;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content.Resources;
using AndroidX.Core.Graphics;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using Google.Android.Material.Color;
using Google.Android.Material.Slider;
using Google.Android.Material.TextField;
using MeltaRo;
using System.Globalization;
using System.Net.Http.Json;
using System.Linq;

namespace WorkingHours;

/// <summary>
/// The listed configuration changes, such as rotation, do not recreate the activity, so the map,
/// marker and pending search survive them.
/// </summary>
[Activity(ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
sealed class GeofenceActivity : AppCompatActivity, IOnMapReadyCallback, ILocationListener, ILabelFormatter
{
	const string API_KEY = "YOUR_GOOGLE_PLACES_API_KEY";

	Circle? circle;
	Marker? marker;
	SupportMapFragment mapFragment = null!;

	GoogleMap? googleMap;
	LatLng position;

	MaterialAutoCompleteTextView locSearch = null!;
	Delayer delayer = null!;
	Slider radiusSlider = null!;

	/// <summary>
	/// Shared by all autocomplete calls of one search and the following details request; it is
	/// cleared after a suggestion is picked, so the next search starts a new session.
	/// </summary>
	string? sessionToken;
	/// <summary>
	/// Last autocomplete result, kept so a dropdown position can be mapped back to its placeId.
	/// </summary>
	List<GooglePlacesSuggestion> suggestions = [];

	protected override void OnCreate(Bundle? savedInstanceState)
	{
		base.OnCreate(savedInstanceState);

		EdgeToEdge.Enable(this);
		SetContentView(Resource.Layout.activity_geofence);

		var toolbar = FindViewById<Google.Android.Material.AppBar.MaterialToolbar>(Resource.Id.toolbar)!;
		toolbar.NavigationClick += (_, _) => OnBackPressedDispatcher.OnBackPressed();
		toolbar.MenuItemClick += Toolbar_MenuItemClick;

		radiusSlider = FindViewById<Slider>(Resource.Id.slider)!;
		var locSearchLayout = FindViewById<TextInputLayout>(Resource.Id.locSearchLayout)!;

		locSearch = FindViewById<MaterialAutoCompleteTextView>(Resource.Id.locSearch)!;
		locSearch.ItemClick += AutoCompleteOption_Click;
		locSearch.TextChanged += (_, e) =>
		{
			// When characters were removed, stale suggestions are hidden. Every edit resets the
			// delayer that runs the search callback.
			if (e.BeforeCount > e.AfterCount)
			{
				locSearch.DismissDropDown();
				locSearch.Adapter = null;
			}
			delayer.Reset();
		};

		// Apply window insets
		Tools.SetWindowInsetsListener(toolbar, (v, insets) =>
		{
			v.SetPadding(insets.Left, 0, insets.Right, 0);
			locSearchLayout.SetPadding(insets.Left, 0, insets.Right, 0);
			// googleMap may still be null here; OnMapReady applies the same padding once the map
			// exists.
			googleMap?.SetPadding(insets.Left, 0, insets.Right, insets.Bottom);

			var layout = (ViewGroup.MarginLayoutParams)radiusSlider.LayoutParameters!;
			layout.RightMargin = insets.Right;
			layout.LeftMargin = insets.Left;
			radiusSlider.LayoutParameters = layout;
		});

		mapFragment = (SupportMapFragment)SupportFragmentManager.FindFragmentById(Resource.Id.map)!;
		mapFragment.GetMapAsync(this);

		position = new LatLng(Settings.GeofenceLat, Settings.GeofenceLon);

		delayer = new(500, async () =>
		{
			try
			{
				if (string.IsNullOrWhiteSpace(locSearch.Text)) return;
				sessionToken ??= Guid.NewGuid().ToString();

				// Assumes the map is ready. The distance between the far-left and near-right
				// corners is the view diagonal, and half of it becomes the bias radius. For
				// example, a 6000 m diagonal gives a 3000 m circle around the visible centre;
				// above 50000 m no locationBias is sent.
				var visibleRegion = googleMap!.Projection.VisibleRegion;

				float[] result = new float[1];
				var farLeft = visibleRegion.FarLeft;
				var nearRight = visibleRegion.NearRight;
				Location.DistanceBetween(farLeft.Latitude, farLeft.Longitude, nearRight.Latitude, nearRight.Longitude, result);
				var radius = result[0] / 2;

				var req = new HttpRequestMessage(HttpMethod.Post, "https://places.googleapis.com/v1/places:autocomplete")
				{
					Content = JsonContent.Create(new GooglePlacesRequest
					{
						input = locSearch.Text,
						sessionToken = sessionToken,
						languageCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
						locationBias = radius > 50000 ? null : new()
						{
							circle = new()
							{
								radius = radius,
								center = new()
								{
									latitude = visibleRegion.LatLngBounds.Center.Latitude,
									longitude = visibleRegion.LatLngBounds.Center.Longitude,
								},
							},
						},
					}, PlacesJsonContext.Default.GooglePlacesRequest),
				};
				// The same key header is sent with the details request in
				// AutoCompleteOption_Click.
				req.Headers.Add("X-Goog-Api-Key", API_KEY);

				var r = await Tools.HttpClient.SendAsync(req);
				var response = await r.Content.ReadFromJsonAsync(PlacesJsonContext.Default.GooglePlacesAutocompleteResponse);
				// A response without suggestions yields an empty list. Any exception in the
				// request or parsing is caught and ignored, so no new dropdown is shown for that
				// attempt.
				suggestions = response!.suggestions ?? [];
				locSearch.Adapter = new LocationsAdapter(locSearch, suggestions.Select(x => x.placePrediction.structuredFormat).ToList());
				locSearch.ShowDropDown();
			}
			catch { }
		}, true);
	}

	public void OnProviderDisabled(string provider)
	{}
	public void OnProviderEnabled(string provider)
	{}
	public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle? extras)
	{}

	void Toolbar_MenuItemClick(object? sender, AndroidX.AppCompat.Widget.Toolbar.MenuItemClickEventArgs e)
	{
		if (e.Item!.ItemId == Resource.Id.item_save)
		{
			// Without a marker (map not ready) nothing is stored, but the activity still returns
			// Ok and closes.
			if (marker != null)
			{
				Settings.GeofenceRadiusMeter = radiusSlider.Value;
				Settings.GeofenceLat = marker.Position.Latitude;
				Settings.GeofenceLon = marker.Position.Longitude;
			}

			SetResult(Result.Ok);
			OnBackPressedDispatcher.OnBackPressed();
		}
		else if (e.Item!.ItemId == Resource.Id.item_device_location)
		{
			var m = (LocationManager)GetSystemService(LocationService)!;
			// From all enabled providers, takes the cached fix with the smallest Accuracy value,
			// that is the tightest error radius. It then asks GPS and network for fresh fixes.
			var loc = m.GetProviders(true)
				.Select(m.GetLastKnownLocation)
				.Where(x => x is not null)
				.MinBy(x => x!.Accuracy);

			if (loc is not null)
			{
				SetMarkerLocation(new LatLng(loc.Latitude, loc.Longitude), true);
			}

			if (m.IsProviderEnabled(LocationManager.GpsProvider))
			{
				m.RequestLocationUpdates(LocationManager.GpsProvider, 0L, 0, this);
			}

			if (m.IsProviderEnabled(LocationManager.NetworkProvider))
			{
				m.RequestLocationUpdates(LocationManager.NetworkProvider, 0L, 0, this);
			}
		}
	}

	public void OnLocationChanged(Location location)
	{
		// The first live fix from either provider moves the marker and cancels all updates for
		// this listener, so each request is one-shot.
		SetMarkerLocation(new LatLng(location.Latitude, location.Longitude), true);
		(GetSystemService(LocationService) as LocationManager)!.RemoveUpdates(this);
	}

	async void AutoCompleteOption_Click(object? sender, AdapterView.ItemClickEventArgs e)
	{
		Tools.HideKeyboard(locSearch);
		// Clearing the text raises TextChanged, which resets the delayer, so Stop must come after
		// it to keep a search from running.
		locSearch.Text = "";
		locSearch.Adapter = null;
		delayer.Stop();

		try
		{
			// sessionToken is sent with the details call and then dropped, ending the session.
			var url = $"https://places.googleapis.com/v1/places/{suggestions[e.Position].placePrediction.placeId}?sessionToken={sessionToken}";
			sessionToken = null;

			var req = new HttpRequestMessage(HttpMethod.Get, url);
			req.Headers.Add("X-Goog-Api-Key", API_KEY);
			// The field mask limits the details response to location, the only field read.
			req.Headers.Add("X-Goog-FieldMask", "location");

			var r = await Tools.HttpClient.SendAsync(req);

			var value = await r.Content.ReadFromJsonAsync(PlacesJsonContext.Default.GooglePlacesDetailsResponse);

			SetMarkerLocation(new LatLng(value!.location.latitude, value.location.longitude), true);
		}
		catch { }
	}

	public void OnMapReady(GoogleMap map)
	{
		googleMap = map;

		if (Helper.IsDarkTheme)
		{
			googleMap.SetMapStyle(MapStyleOptions.LoadRawResourceStyle(this, Resource.Raw.map));
		}

		// Taps move the marker without moving the camera; drags redraw the circle as the marker
		// moves.
		googleMap.MapClick += (_, e) => SetMarkerLocation(e.Point, false);
		googleMap.MarkerDrag += (_, e) => DrawCircle(e.Marker!.Position);
		googleMap.MarkerClick += (_, e) =>
		{
			// Clicking any marker other than the geofence marker moves the geofence marker onto
			// it.
			if (e.Marker != marker)
			{
				SetMarkerLocation(e.Marker!.Position, false);
			}
		};

		marker = googleMap.AddMarker(new MarkerOptions()
			.SetPosition(position)
			.Draggable(true)
			.InvokeZIndex(1000)
			.SetIcon(BitmapDescriptorFactory.FromBitmap(Tools.GetBitmap(Resource.Drawable.ic_marker, this, 2)!)));
		// The stored radius is truncated to whole metres; slider changes redraw the circle around
		// the marker.
		radiusSlider.Value = (int)Settings.GeofenceRadiusMeter;
		radiusSlider.SetLabelFormatter(this);
		Tools.AddOnChangeListener(radiusSlider, _ => DrawCircle(marker!.Position));

		// Insets are applied here because the inset listener may have run before googleMap
		// existed.
		var insets = ViewCompat.GetRootWindowInsets(mapFragment.View!)?.GetInsets(WindowInsetsListener.TypeMask);
		if (insets is not null)
		{
			googleMap.SetPadding(insets.Left, 0, insets.Right, insets.Bottom);
		}

		// Centres the camera on the stored position at zoom 16 and draws the initial circle.
		SetMarkerLocation(position, true);
	}

	/// <summary>
	/// Truncates, so 149.7 becomes "149 m".
	/// </summary>
	public string GetFormattedValue(float value) => $"{(int)value} m";

	void SetMarkerLocation(LatLng pos, bool moveMap)
	{
		// Calls made before the map is ready are ignored.
		if (googleMap is null) return;
		if (moveMap) googleMap.MoveCamera(CameraUpdateFactory.NewLatLngZoom(pos, 16));

		marker!.Position = pos;
		DrawCircle(pos);
	}

	void DrawCircle(LatLng pos)
	{
		// The circle is created once; after that it is only moved and resized.
		if (circle is not null)
		{
			circle.Radius = radiusSlider.Value;
			circle.Center = pos;
			return;
		}

		const int FILL_ALPHA = 64; // 25%
		// Falls back to colour 0 if colorPrimary does not resolve.
		var strokeColor = new Color(MaterialColors.GetColor(this, Resource.Attribute.colorPrimary, 0));
		var fillColor = strokeColor.WithAlpha(FILL_ALPHA);
		var strokeWidthPx = Tools.DpToPx(2);

		circle = googleMap!.AddCircle(new CircleOptions()
			.InvokeCenter(pos)
			.InvokeRadius(radiusSlider.Value)
			.InvokeFillColor((int)fillColor)
			.InvokeStrokeColor((int)strokeColor)
			.InvokeStrokeWidth(strokeWidthPx));
	}

	/// <summary>
	/// Removes any outstanding location updates so the LocationManager stops delivering to this
	/// destroyed activity, then disposes the delayer.
	/// </summary>
	protected override void OnDestroy()
	{
		(GetSystemService(LocationService) as LocationManager)!.RemoveUpdates(this);
		delayer.Dispose();
		base.OnDestroy();
	}
}
