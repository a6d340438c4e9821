namespace MeltaRo;

/// <summary>
/// Secrets kept as files in the app's private storage, one per key.
/// </summary>
internal static class SecureStorage
{
	static string PathOf(string key) => Path.Combine(Directory.CreateDirectory(Path.Combine(Application.Context.FilesDir!.AbsolutePath, "secure")).FullName, key);

	public static string? Get(string key) => File.Exists(PathOf(key)) ? File.ReadAllText(PathOf(key)) : null;

	public static void Set(string key, string value) => File.WriteAllText(PathOf(key), value);

	public static void Remove(string key) => File.Delete(PathOf(key));
}
