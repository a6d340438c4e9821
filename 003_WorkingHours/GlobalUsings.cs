// The implicit usings of .NET for Android, and the namespaces the files use without a using.
global using Android.App;
global using Android.Widget;
global using Bundle = Android.OS.Bundle;
global using MeltaRo;
global using MeltaRo.Extensions;
global using System.Net;
global using System.Text.Json;
global using Android.Content;
global using Android.Graphics;
global using Android.Views;
global using SQLite;
global using System.Collections.ObjectModel;
global using System.Globalization;
global using static MeltaRo.Localized;
global using Google.Android.Material.Button;
global using AndroidX.Activity;
