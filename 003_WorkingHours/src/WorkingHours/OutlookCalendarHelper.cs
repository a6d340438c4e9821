/*
 * Keeps Microsoft Graph credentials for the user's Outlook calendars and turns their calendar
 * events into AppointmentEntry items. Init restores credentials from secure storage, Connect
 * obtains new ones through OneDriveHelper, and Disconnect erases them; all three share the static
 * credentials field and VaultID. CheckOutlookAppointments refreshes the token when needed and
 * caches the calendar list once. It then queries the calendars that are not hidden in $batch
 * requests of up to 20 and maps each event, reconnecting and calling itself again when the token
 * is rejected.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace WorkingHours;

internal static class OutlookCalendarHelper
{
	/// <summary>
	/// Cached list of the account's calendars, filled by the first query while null; Disconnect
	/// does not clear it.
	/// </summary>
	public static List<MicrosoftCalendar> Calendars;
	const string VaultID = "OutlookCalendar_v2";

	static GraphAuthResult credentials;

	/// <summary>
	/// Runs on a background task and returns at once, so IsLoggedIn stays false until the stored
	/// JSON has been read and deserialized.
	/// </summary>
	public static void Init()
		=> Task.Run(() =>
		{
			var authData = MeltaRo.SecureStorage.Get(VaultID);

			if (authData == null)
				return;

			credentials = JsonSerializer.Deserialize(authData, OneDriveJsonContext.Default.GraphAuthResult);
		});


	public static bool IsLoggedIn
		=> credentials != null;

	public static async Task Connect()
	{
		if (App.IsProVersion == false)
		{
			IapHelper.ShowProFeaturePrompt(true);
			return;
		}

		// Any exception from authentication is caught, so CheckCalendars runs either way and
		// credentials keep their previous value.
		try
		{
			credentials = await OneDriveHelper.AuthenticateAsync(scope: "Calendars.Read Calendars.Read.Shared", vaultId: VaultID).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
		}

		CalendarHelper.CheckCalendars();
	}

	public static void Disconnect()
	{
		MeltaRo.SecureStorage.Remove(VaultID);
		credentials = null;
		CalendarHelper.Reload();
	}

	public static async Task<List<AppointmentEntry>> CheckOutlookAppointments(bool onlyQueryCalendars)
	{
		var appointmentsToAdd = new List<AppointmentEntry>();

		try
		{
			if (IsLoggedIn == false)
				return appointmentsToAdd;

			//Update access token
			if (credentials.expires_on < DateTime.UtcNow.AddMinutes(6))
				credentials = await OneDriveHelper.GetAccessToken(credentials, null, VaultID).ConfigureAwait(false);

			var accessToken = credentials?.access_token;

			//Get Calendars
			if (Calendars is null)
			{
				string query = "https://graph.microsoft.com/v1.0/me/calendars?$select=name,owner,hexcolor";

				using (var response = await OneDriveHelper.SendRequest(method: HttpMethod.Get, query, accessToken, maxRetryCount: 1).ConfigureAwait(false))
					Calendars = (await response.Content.ReadFromJsonAsync(OneDriveJsonContext.Default.ListResponseMicrosoftCalendar).ConfigureAwait(false)).value;
			}

			// Returns an empty list once the calendar list is known, without querying any events.
			if (onlyQueryCalendars)
				return appointmentsToAdd;

			//Get appointments out of the selected calendars

			List<MicrosoftCalendar> calendarsToQuery = Calendars.ExceptBy(Settings.HiddenCalendars, x => x.id).ToList();

			// Chunks of 20 match the Graph $batch limit. Each request's id is its calendar's index
			// within the chunk, which lets every batch response be matched back to its calendar
			// below.
			foreach (var subList in calendarsToQuery.SplitList(20))
			{
				var requestRoot = new BatchRequestRoot
				{
					requests = subList.Select(item => new BatchRequest
					{
						id = subList.IndexOf(item).ToString(),
						method = "GET",
						headers = new Dictionary<string, string> { ["Prefer"] = "outlook.body-content-type=text" },
						url = $"/me/calendars/{item.id}/calendarView"
							+ "?$top=1000"
							+ "&$filter=isAllDay eq false"
							+ "&$select=subject,start,end,body"
							+ "&startDateTime=" + CalendarHelper.QueryMinDate.ToUniversalTime().ToString("o")
							+ "&endDateTime=" + DateTime.Today.AddDays(1).ToUniversalTime().ToString("o"),
					}).ToList()
				};

				//Create batch request
				using (var response = await OneDriveHelper.SendRequest(method: HttpMethod.Post, "https://graph.microsoft.com/v1.0/$batch", accessToken, content: JsonContent.Create(requestRoot, OneDriveJsonContext.Default.BatchRequestRoot), maxRetryCount: 1).ConfigureAwait(false))
				{
					var result = await response.Content.ReadFromJsonAsync(OneDriveJsonContext.Default.BatchResponseRootMicrosoftEvent).ConfigureAwait(false);

					appointmentsToAdd.AddRange(result.responses.Where(x => x.body.value is not null).SelectMany(br =>
					{
						var calendar = subList[br.id];

						return br.body.value.Select(x => new AppointmentEntry
						{
							Type = AppointmentType.Outlook,
							ID = x.id,
							Start = x.start.ToDateTimeOffset().DateTime,
							End = x.end.ToDateTimeOffset().DateTime,
							Title = x.subject ?? "",
							Details = x.body.content.Trim(),
							CalendarName = calendar.name,
							Color = Tools.GetColor(string.IsNullOrEmpty(calendar.hexColor) ? "#5875F7" : calendar.hexColor)
						});
					}));
				}
			}
		}
		catch (SyncException<OneDriveError> ex) when (ex.Error.error?.code == "InvalidAuthenticationToken")
		{
			// A rejected token drops the stored credentials and signs in again on the main thread,
			// then the whole query is repeated.
			await MainThread.InvokeOnMainThreadAsync(async () =>
			{
				Disconnect();
				await Connect();
			}).ConfigureAwait(false);

			return await CheckOutlookAppointments(onlyQueryCalendars).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
		}

		return appointmentsToAdd;
	}

	/// <summary>
	/// Parses Graph's dateTime text in the exact format, marks it as UTC and converts it to local
	/// time; for example "T14:00:00.0000000" is read as 14:00 UTC and shifted by the local offset.
	/// </summary>
	private static DateTimeOffset ToDateTimeOffset(this DateTimeTimeZone dateTimeTimeZone)
		=> new DateTimeOffset(DateTime.SpecifyKind(DateTime.ParseExact(dateTimeTimeZone.dateTime, "yyyy-MM-ddTHH:mm:ss.fffffffK", System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Utc)).ToLocalTime();
}
