/*
 * Adapts a .NET delegate into a Kotlin one-argument function object that Java can call: Invoke
 * casts the incoming object to TIn and returns the delegate's result, or Kotlin Unit if there is
 * no delegate.
 */
using Android.Runtime;
using Kotlin;
using System;

namespace FenlaRio.ColorWheelLib.Implementors
{
	sealed class KtFunction1<TIn, TOut> : global::Java.Lang.Object,
		global::Kotlin.Jvm.Functions.IFunction1
		where TIn : global::Java.Lang.Object
		where TOut : global::Java.Lang.Object
	{
		private readonly Func<TIn, TOut> _function1;

		public KtFunction1(Func<TIn, TOut> function1)
		{
			_function1 = function1;
		}

		public global::Java.Lang.Object Invoke(global::Java.Lang.Object obj)
		{
			if (_function1 != null)
				return _function1((TIn)obj);
			return Unit.Instance;
		}
	}
}
