/*
 * Tells the binding runtime how to turn Java class names from five com/fenlario/colorwheel
 * packages into managed types. RegisterPackages pairs each package prefix with a lookup delegate
 * by array position. Each lookup builds its own mapping array on first use and hands it to Lookup.
 * Lookup finds the managed type name for a Java class and resolves it with Type.GetType.
 */
using System.Runtime.CompilerServices;

namespace Java.Interop {
	internal class __TypeRegistrations {
		[MethodImpl (MethodImplOptions.NoInlining)]
		public static void RegisterPackages ()
		{
			// Element i of the package array is served by element i of the delegate array, so the
			// two arrays must stay in the same order.
			TypeManager.RegisterPackages (
					new []{ "com/fenlario/colorwheel", "com/fenlario/colorwheel/extensions", "com/fenlario/colorwheel/gradientseekbar", "com/fenlario/colorwheel/thumb", "com/fenlario/colorwheel/utils" },
					new System.Converter<string, System.Type>[]{ lookup_com_fenlario_colorwheel_package, lookup_com_fenlario_colorwheel_extensions_package, lookup_com_fenlario_colorwheel_gradientseekbar_package, lookup_com_fenlario_colorwheel_thumb_package, lookup_com_fenlario_colorwheel_utils_package }
			);
		}

	/// <summary>
	/// Each mapping field stays null until its package's lookup first runs; entries have the form
	/// javaName:managedName.
	/// </summary>
	static string[] package_com_fenlario_colorwheel_mappings;

	static string[] package_com_fenlario_colorwheel_extensions_mappings;

	static string[] package_com_fenlario_colorwheel_gradientseekbar_mappings;

	static string[] package_com_fenlario_colorwheel_thumb_mappings;

	static string[] package_com_fenlario_colorwheel_utils_mappings;

	/// <summary>
	/// Returns null when the Java name has no entry, and also when Type.GetType cannot load the
	/// managed name it maps to.
	/// </summary>
	static System.Type Lookup (string[] mappings, string javaType)
	{
		var t = TypeManager.LookupTypeMapping (mappings, javaType);
		return t != null ? System.Type.GetType (t) : null;
	}

	static System.Type lookup_com_fenlario_colorwheel_package (string klass)
	{
		// The null check puts off building the array until a class from this package is first
		// looked up.
		if (package_com_fenlario_colorwheel_mappings == null) {
			// The root package maps a single class, ColorWheel.
			package_com_fenlario_colorwheel_mappings = new string[]{ "com/fenlario/colorwheel/ColorWheel:FenlaRio.ColorWheelLib.ColorWheel" };
		}
		return Lookup (package_com_fenlario_colorwheel_mappings, klass);
	}

	static System.Type lookup_com_fenlario_colorwheel_extensions_package (string klass)
	{
		if (package_com_fenlario_colorwheel_extensions_mappings == null) {
			package_com_fenlario_colorwheel_extensions_mappings = new string[]{ "com/fenlario/colorwheel/extensions/ParcelExtensionsKt:FenlaRio.ColorWheelLib.Extensions.ParcelExtensionsKt" };
		}
		return Lookup (package_com_fenlario_colorwheel_extensions_mappings, klass);
	}

	static System.Type lookup_com_fenlario_colorwheel_gradientseekbar_package (string klass)
	{
		if (package_com_fenlario_colorwheel_gradientseekbar_mappings == null) {
			// Java inner classes appear with a $, as in GradientSeekBar$Orientation, and are
			// paired with nested managed names written with a slash.
			package_com_fenlario_colorwheel_gradientseekbar_mappings = new string[]{ "com/fenlario/colorwheel/gradientseekbar/GradientSeekBar:FenlaRio.ColorWheelLib.GradientSeekBars.GradientSeekBar", "com/fenlario/colorwheel/gradientseekbar/GradientSeekBar$Orientation:FenlaRio.ColorWheelLib.GradientSeekBars.GradientSeekBar/Orientation", "com/fenlario/colorwheel/gradientseekbar/GradientSeekBar$WhenMappings:FenlaRio.ColorWheelLib.GradientSeekBars.GradientSeekBar/WhenMappings", "com/fenlario/colorwheel/gradientseekbar/GradientSeekBarKt:FenlaRio.ColorWheelLib.GradientSeekBars.GradientSeekBarKt" };
		}
		return Lookup (package_com_fenlario_colorwheel_gradientseekbar_mappings, klass);
	}

	static System.Type lookup_com_fenlario_colorwheel_thumb_package (string klass)
	{
		if (package_com_fenlario_colorwheel_thumb_mappings == null) {
			package_com_fenlario_colorwheel_thumb_mappings = new string[]{ "com/fenlario/colorwheel/thumb/ThumbDrawableStateKt:FenlaRio.ColorWheelLib.Thumbs.ThumbDrawableStateKt" };
		}
		return Lookup (package_com_fenlario_colorwheel_thumb_mappings, klass);
	}

	static System.Type lookup_com_fenlario_colorwheel_utils_package (string klass)
	{
		if (package_com_fenlario_colorwheel_utils_mappings == null) {
			// The utils package maps five classes, each Java name paired with a managed type under
			// FenlaRio.ColorWheelLib.Utils.
			package_com_fenlario_colorwheel_utils_mappings = new string[]{ "com/fenlario/colorwheel/utils/ColorUtilsKt:FenlaRio.ColorWheelLib.Utils.ColorUtilsKt", "com/fenlario/colorwheel/utils/HsvColor:FenlaRio.ColorWheelLib.Utils.HsvColor", "com/fenlario/colorwheel/utils/HsvColorKt:FenlaRio.ColorWheelLib.Utils.HsvColorKt", "com/fenlario/colorwheel/utils/MathUtilsKt:FenlaRio.ColorWheelLib.Utils.MathUtilsKt", "com/fenlario/colorwheel/utils/TouchUtilsKt:FenlaRio.ColorWheelLib.Utils.TouchUtilsKt" };
		}
		return Lookup (package_com_fenlario_colorwheel_utils_mappings, klass);
	}
	}
}
