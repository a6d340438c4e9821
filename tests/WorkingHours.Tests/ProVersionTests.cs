using System.Net;
using System.Text;
using MeltaRo;
using Xunit;
using static WorkingHours.Tests.AppDevice;

namespace WorkingHours.Tests;

/// <summary>
/// The pro version (jobs 20 and 21): the trial and what it gates, the licence key and the about
/// screen; then the rules of the trial's days, the reset of pro features and the licence check.
/// </summary>
public class ProVersionTests
{
    static void MoveInstallDate(double daysAgo) => Device.Device.Main.Invoke(() => InstallationDateHelper.SetInstallDate(DateTimeOffset.UtcNow.AddDays(-daysAgo), true));

    [Fact]
    public void AfterTheTrialASixthTaskAndALicenceKeyAreRefused()
    {
        using var servers = new StubServers();
        var dir = AppDevice.StartFresh();
        Run("nav");
        // A fresh install shows 6 whole days of the seven left.
        Assert.Contains("Currently: Pro version trial (6 days left)", Device.Device.Screen());
        // No ad is shown during the trial.
        Assert.Equal(0, Device.Device.Main.Invoke(() => Device.Device.Top.FindViewById<Android.Views.ViewGroup>(Resource.Id.ad_container)!.ChildCount));
        // With No task these make 5 tasks, the free limit.
        foreach (var name in new[] { "Client A", "Client B", "Client C", "Client D" })
            NewTask(name);
        Run("job 123");

        // Eight days later the trial has ended.
        MoveInstallDate(8);
        // Starting again on the same directory makes the app see the trial's end.
        AppDevice.Start(dir);
        AppDevice.WaitFor(() => IapHelper.IsProVersion == false);
        // A free user gets the banner, which loads nothing here, once consent allows ads.
        AppDevice.WaitFor(() => Device.Device.Top.FindViewById<Android.Views.ViewGroup>(Resource.Id.ad_container)!.GetChildAt(0) is Android.Gms.Ads.AdView);
        Run("nav");
        Assert.DoesNotContain("license_details", Device.Device.Screen());
        Run("menu tasks", "tap fabAdd");
        Assert.Contains("The free version allows up to 5 tasks.", Device.Device.Screen());
        Assert.Equal(5, DatabaseHelper.Projects.Count);

        Run("dialog positive", "open workinghours://gumroad");
        AppDevice.WaitFor(() => Device.Device.Screen().Contains("license_key_text"));
        Assert.DoesNotContain("monthly_btn", Device.Device.Screen());
        // The end icon submits the key; the key stays in the field when the check refuses it.
        Run("type license_key_text ABC-123", "endicon license_key_layout");
        AppDevice.WaitFor(() => Device.Device.Toasts.Contains("That license does not exist for the provided product."));
        Assert.False(Settings.IsProVersion);
        Assert.Contains("license_key_text: TextInputEditText \"ABC-123\"", Device.Device.Screen());
    }

    [Fact]
    public void TheContactDialogsFeedbackLinkOpensItsPage()
    {
        AppDevice.StartFresh();
        Run("nav", "menu about", "item list 1", "tap btnFeature");
        Assert.Contains("https://apps.example/feedback?app=WorkingHours", Device.Device.BrowserUrls);
        Assert.Empty(Device.Device.Dialogs);
    }

    [Fact]
    public void TheTrialLastsSevenDaysAndCountsWholeDaysLeft()
    {
        AppDevice.StartFresh();
        // 7 − 2.5 = 4.5 days left, shown as 4 whole days.
        MoveInstallDate(2.5);
        Assert.True(App.InTrialPhase);
        Assert.EndsWith("(4 days left)", App.GetTrialDaysRemainingText());
        MoveInstallDate(7.01);
        Assert.False(App.InTrialPhase);
    }

    [Fact]
    public void ProFeaturesAreResetOnceWhenTheLicenceIsKnownToBeFree()
    {
        AppDevice.StartFresh();
        Device.Device.Main.Invoke(() =>
        {
            Settings.NotificationMode = "Always";
            Settings.UseGeofencing = true;
            Settings.PomodoroSyncWithTimer = true;

            // An unknown licence state resets nothing.
            IapHelper.IsProVersion = null;
            Assert.False(App.TryResetProFeatures());
            Assert.Equal("Always", Settings.NotificationMode);

            IapHelper.IsProVersion = false;
            Assert.False(App.TryResetProFeatures());
            // The first call with a known free licence resets these and sync, and returns false;
            // the next call returns true.
            Assert.Equal(("Never", false, false, SyncMode.Disabled), (Settings.NotificationMode, Settings.UseGeofencing, Settings.PomodoroSyncWithTimer, Settings.SyncMode));
            Assert.True(App.TryResetProFeatures());
        });
        Assert.Contains("Unlock the pro version", Device.Device.Screen());
    }

    [Theory]
    [InlineData(404, """{"success":false,"message":"That license does not exist for the provided product."}""", "That license does not exist for the provided product.")]
    [InlineData(200, """{"success":true,"purchase":{"refunded":true}}""", "The license key is not valid.")]
    [InlineData(200, """{"success":true,"purchase":{"chargebacked":true}}""", "The license key is not valid.")]
    [InlineData(200, """{"success":true,"purchase":{"subscription_ended_at":"2026-01-01T00:00:00Z"}}""", "The license key is not valid.")]
    [InlineData(200, """{"success":true,"purchase":{"subscription_cancelled_at":"2026-01-01T00:00:00Z"}}""", "The license key is not valid.")]
    [InlineData(200, """{"success":true,"purchase":{"subscription_failed_at":"2026-01-01T00:00:00Z"}}""", "The license key is not valid.")]
    [InlineData(200, """{"success":true}""", "The license key is not valid.")]
    public void ALicenceIsRefusedUnlessConfirmedForAPurchaseStillInForce(int status, string reply, string toast)
    {
        AppDevice.StartFresh();
        int port = StubServers.FreePort();
        using var server = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        server.Start();
        // Answers one request only, which is all the single check makes.
        server.BeginGetContext(result =>
        {
            var context = server.EndGetContext(result);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(reply));
            context.Response.Close();
        }, null);
        // Sends the store API host to the local listener; cleared in finally so other tests are
        // not redirected.
        Environment.SetEnvironmentVariable("DEVICE_HOSTS", $"api.store.example=http://127.0.0.1:{port}");
        try
        {
            GumroadHelper.CheckLicense("ABC-123").Wait();
        }
        finally
        {
            Environment.SetEnvironmentVariable("DEVICE_HOSTS", null);
        }
        // The toast may follow the finished check, so it is waited for.
        AppDevice.WaitFor(() => Device.Device.Toasts.Contains(toast));
        Assert.False(Settings.IsProVersion);
    }
}
