// The implicit usings of .NET for Android, and the namespaces the files use without a using.
global using Android.App;
global using Bundle = Android.OS.Bundle;
global using MeltaRo;
