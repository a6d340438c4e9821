/*
 * Fetches Android string resources from the application context, either by numeric id or by
 * resource name.
 */
namespace MeltaRo;
using static Android.App.Application;

public static class Localized
{
    public static string L(int stringId) => Context.GetString(stringId);
    public static string L(string name) => L(Context.Resources.GetIdentifier(name, "string", Context.PackageName));
}
