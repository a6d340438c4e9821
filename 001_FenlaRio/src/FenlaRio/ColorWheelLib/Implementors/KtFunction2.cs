/*
 * Adapts a .NET delegate into a Kotlin two-argument function object: Invoke casts each incoming
 * Java object to its type parameter and returns the delegate's result, or Kotlin Unit if no
 * delegate was given.
 */
using Android.Runtime;
using Kotlin;
using System;

namespace FenlaRio.ColorWheelLib.Implementors
{
	sealed class KtFunction2<TIn1, TIn2, TOut> : global::Java.Lang.Object,
		global::Kotlin.Jvm.Functions.IFunction2
		where TIn1 : global::Java.Lang.Object
		where TIn2 : global::Java.Lang.Object
		where TOut : global::Java.Lang.Object
	{
		private readonly Func<TIn1, TIn2, TOut> _function2;

		public KtFunction2(Func<TIn1, TIn2, TOut> function2)
		{
			_function2 = function2;
		}

		public global::Java.Lang.Object Invoke(global::Java.Lang.Object obj1, global::Java.Lang.Object obj2)
		{
			if (_function2 != null)
				return _function2((TIn1)obj1, (TIn2)obj2);
			return Unit.Instance;
		}
	}
}
