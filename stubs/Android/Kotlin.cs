// Stands in for the Kotlin standard library's binding (Xamarin.Kotlin.StdLib): the function types
// that Kotlin lambdas are passed as, and Unit.
namespace Kotlin
{
    public sealed class Unit : Java.Lang.Object
    {
        Unit()
        {
        }

        public static Unit Instance { get; } = new();
    }
}

namespace Kotlin.Jvm.Functions
{
    public interface IFunction1 : Android.Runtime.IJavaObject
    {
        Java.Lang.Object Invoke(Java.Lang.Object p0);
    }

    public interface IFunction2 : Android.Runtime.IJavaObject
    {
        Java.Lang.Object Invoke(Java.Lang.Object p0, Java.Lang.Object p1);
    }
}
