// The start: it does the host's part and no more. It hands the app's assembly to the stand-in
// device, which creates the app's [Application] class and runs its OnCreate, opens the launcher
// activity (MainActivity, or the launcher activity named on the command line) and reads commands from
// standard input (see README).
using System.Reflection;

Device.Device.Start(Assembly.Load("WorkingHours"));
try
{
    Device.Device.Launch(args.FirstOrDefault());
}
catch (Android.Content.ActivityNotFoundException e)
{
    // The launcher opens only launcher activities.
    Console.Error.WriteLine(e.Message);
    return 1;
}
Device.Device.RunCommands(Console.In);
return 0;
