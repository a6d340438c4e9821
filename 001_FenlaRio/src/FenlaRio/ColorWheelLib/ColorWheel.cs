/*
 * Exposes a Java color wheel view to .NET code as an Android View subclass. Every constructor,
 * property and method forwards through the shared static _members table, which finds Java members
 * by name and JNI signature and invokes them on the Java object behind Handle. Constructors create
 * that Java object unless a handle is already present, and properties call the Java getters and
 * setters directly. SetColorChangeListener adapts a .NET Action<int> into the Kotlin one-argument
 * function the Java view expects, by way of KtFunction1.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using System;
using Android.Graphics;
using System.Runtime;
using Java.Interop;

namespace FenlaRio.ColorWheelLib
{
	[Register("com/fenlario/colorwheel/ColorWheel", DoNotGenerateAcw = true)]
	public class ColorWheel : global::Android.Views.View
	{
		/// <summary>
		/// Binds the Java class name to this managed type. Every JNI call below resolves its Java
		/// member through this one shared table, so the name here must match the one in the
		/// Register attribute above.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers("com/fenlario/colorwheel/ColorWheel", typeof(ColorWheel));

		/// <summary>
		/// Raw JNI handle to the Java class, taken from the same peer table.
		/// </summary>
		internal static IntPtr class_ref
		{
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override JniPeerMembers JniPeerMembers
		{
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType tell the binding runtime which Java class and managed
		/// type these member bindings belong to.
		/// </summary>
		protected override IntPtr ThresholdClass
		{
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override Type ThresholdType
		{
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps a Java object that already exists; transfer states whether this wrapper takes over
		/// the given reference.
		/// </summary>
		protected ColorWheel(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		/// <summary>
		/// Java constructor taking a Context and returning void. The base call starts with no
		/// handle, and the Java object is created only below.
		/// </summary>
		[Register(".ctor", "(Landroid/content/Context;)V", "")]
		public unsafe ColorWheel(Context context)
			: base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			const string signature = "(Landroid/content/Context;)V";

			// A handle that is already set means a Java peer exists for this wrapper, so creating
			// another Java object here would leave it unbound.
			if (Handle != IntPtr.Zero)
				return;

			// One slot per Java parameter; a null context is passed to Java as a null reference.
			JniArgumentValue* args = stackalloc JniArgumentValue[1];
			args[0] = new JniArgumentValue(context == null ? IntPtr.Zero : context.Handle);

			// Creation is split in two: StartCreateInstance allocates the Java object for the
			// runtime type, which may be a managed subclass. SetHandle then makes this wrapper own
			// the new local reference, and only after that does FinishCreateInstance run the Java
			// constructor, so the wrapper is bound before the constructor body runs.
			var instance = _members.InstanceMethods.StartCreateInstance(signature, GetType(), args);
			SetHandle(instance.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance(signature, this, args);

			// Only the raw handle crossed to Java, so the managed Context must stay alive until
			// the call has returned.
			GC.KeepAlive(context);
		}

		/// <summary>
		/// Same steps as the one-argument constructor, adding the attribute set, which may be null.
		/// </summary>
		[Register(".ctor", "(Landroid/content/Context;Landroid/util/AttributeSet;)V", "")]
		public unsafe ColorWheel(Context context, IAttributeSet attrs)
			: base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			const string signature = "(Landroid/content/Context;Landroid/util/AttributeSet;)V";

			if (Handle != IntPtr.Zero)
				return;

			JniArgumentValue* args = stackalloc JniArgumentValue[2];
			args[0] = new JniArgumentValue(context == null ? IntPtr.Zero : context.Handle);
			args[1] = new JniArgumentValue(attrs == null ? IntPtr.Zero : attrs.Handle);

			var instance = _members.InstanceMethods.StartCreateInstance(signature, GetType(), args);
			SetHandle(instance.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance(signature, this, args);

			GC.KeepAlive(context);
			GC.KeepAlive(attrs);
		}

		/// <summary>
		/// The default style attribute is passed as a plain int and, holding no reference, needs no
		/// KeepAlive.
		/// </summary>
		[Register(".ctor", "(Landroid/content/Context;Landroid/util/AttributeSet;I)V", "")]
		public unsafe ColorWheel(Context context, IAttributeSet attrs, int defStyleAttr)
			: base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			const string signature = "(Landroid/content/Context;Landroid/util/AttributeSet;I)V";

			if (Handle != IntPtr.Zero)
				return;

			JniArgumentValue* args = stackalloc JniArgumentValue[3];
			args[0] = new JniArgumentValue(context == null ? IntPtr.Zero : context.Handle);
			args[1] = new JniArgumentValue(attrs == null ? IntPtr.Zero : attrs.Handle);
			args[2] = new JniArgumentValue(defStyleAttr);

			var instance = _members.InstanceMethods.StartCreateInstance(signature, GetType(), args);
			SetHandle(instance.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance(signature, this, args);

			GC.KeepAlive(context);
			GC.KeepAlive(attrs);
		}

		/// <summary>
		/// The getter wraps the returned local reference as an IFunction1 and takes ownership of
		/// it; the setter passes a Java null for a null value.
		/// </summary>
		public unsafe global::Kotlin.Jvm.Functions.IFunction1 ColorChangeListener
		{
			[Register("getColorChangeListener", "()Lkotlin/jvm/functions/Function1;", "")]
			get
			{
				// A nonvirtual call: the Java getter is invoked directly by name and signature,
				// not through override dispatch.
				var result = _members.InstanceMethods.InvokeNonvirtualObjectMethod("getColorChangeListener.()Lkotlin/jvm/functions/Function1;", this, null);
				return global::Java.Lang.Object.GetObject<global::Kotlin.Jvm.Functions.IFunction1>(result.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[Register("setColorChangeListener", "(Lkotlin/jvm/functions/Function1;)V", "")]
			set
			{
				JniArgumentValue* args = stackalloc JniArgumentValue[1];
				args[0] = new JniArgumentValue(value == null ? IntPtr.Zero : value.Handle);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod("setColorChangeListener.(Lkotlin/jvm/functions/Function1;)V", this, args);
				// Only value's raw handle reached Java, so the wrapper must outlive the call.
				GC.KeepAlive(value);
			}
		}

		public unsafe bool InterceptTouchEvent
		{
			[Register("getInterceptTouchEvent", "()Z", "")]
			get
			{
				return _members.InstanceMethods.InvokeNonvirtualBooleanMethod("getInterceptTouchEvent.()Z", this, null);
			}
			[Register("setInterceptTouchEvent", "(Z)V", "")]
			set
			{
				JniArgumentValue* args = stackalloc JniArgumentValue[1];
				args[0] = new JniArgumentValue(value);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod("setInterceptTouchEvent.(Z)V", this, args);
			}
		}

		/// <summary>
		/// The whole color as one packed int, forwarded unchanged in both directions.
		/// </summary>
		public unsafe int Rgb
		{
			[Register("getRgb", "()I", "")]
			get
			{
				return _members.InstanceMethods.InvokeNonvirtualInt32Method("getRgb.()I", this, null);
			}
			[Register("setRgb", "(I)V", "")]
			set
			{
				JniArgumentValue* args = stackalloc JniArgumentValue[1];
				args[0] = new JniArgumentValue(value);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod("setRgb.(I)V", this, args);
			}
		}

		public unsafe int ThumbColor
		{
			[Register("getThumbColor", "()I", "")]
			get
			{
				return _members.InstanceMethods.InvokeNonvirtualInt32Method("getThumbColor.()I", this, null);
			}
			[Register("setThumbColor", "(I)V", "")]
			set
			{
				JniArgumentValue* args = stackalloc JniArgumentValue[1];
				args[0] = new JniArgumentValue(value);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod("setThumbColor.(I)V", this, args);
			}
		}

		/// <summary>
		/// No range is checked here; any float goes to Java as given.
		/// </summary>
		public unsafe float ThumbColorCircleScale
		{
			[Register("getThumbColorCircleScale", "()F", "")]
			get
			{
				return _members.InstanceMethods.InvokeNonvirtualSingleMethod("getThumbColorCircleScale.()F", this, null);
			}
			[Register("setThumbColorCircleScale", "(F)V", "")]
			set
			{
				JniArgumentValue* args = stackalloc JniArgumentValue[1];
				args[0] = new JniArgumentValue(value);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod("setThumbColorCircleScale.(F)V", this, args);
			}
		}

		public unsafe int ThumbRadius
		{
			[Register("getThumbRadius", "()I", "")]
			get
			{
				return _members.InstanceMethods.InvokeNonvirtualInt32Method("getThumbRadius.()I", this, null);
			}
			[Register("setThumbRadius", "(I)V", "")]
			set
			{
				JniArgumentValue* args = stackalloc JniArgumentValue[1];
				args[0] = new JniArgumentValue(value);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod("setThumbRadius.(I)V", this, args);
			}
		}

		public unsafe int ThumbStrokeColor
		{
			[Register("getThumbStrokeColor", "()I", "")]
			get
			{
				return _members.InstanceMethods.InvokeNonvirtualInt32Method("getThumbStrokeColor.()I", this, null);
			}
			[Register("setThumbStrokeColor", "(I)V", "")]
			set
			{
				JniArgumentValue* args = stackalloc JniArgumentValue[1];
				args[0] = new JniArgumentValue(value);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod("setThumbStrokeColor.(I)V", this, args);
			}
		}

		/// <summary>
		/// Overload of the Java setRgb that takes three separate channel ints instead of one packed
		/// value; nothing is range-checked before the call.
		/// </summary>
		[Register("setRgb", "(III)V", "")]
		public unsafe void SetRgb(int r, int g, int b)
		{
			JniArgumentValue* args = stackalloc JniArgumentValue[3];
			args[0] = new JniArgumentValue(r);
			args[1] = new JniArgumentValue(g);
			args[2] = new JniArgumentValue(b);
			_members.InstanceMethods.InvokeNonvirtualVoidMethod("setRgb.(III)V", this, args);
		}

		/// <summary>
		/// The lambda receives a boxed Java Integer, unboxes it and passes it to onColorChange. It
		/// returns Kotlin Unit because a Kotlin Function1 must return an object even when the
		/// result is unused. A null onColorChange still installs a listener, but that listener does
		/// nothing.
		/// </summary>
		public void SetColorChangeListener(Action<int> onColorChange)
		{
			this.ColorChangeListener = new global::FenlaRio.ColorWheelLib.Implementors.KtFunction1<global::Java.Lang.Integer, global::Kotlin.Unit>(rawRgb =>
			{
				// Only a missing value is skipped; a packed -1 is opaque white (0xFFFFFFFF), a real
				// color.
				if (rawRgb != null)
				{
					onColorChange?.Invoke(rawRgb.IntValue());
				}
				// Returned on every path, including when rawRgb is null.
				return global::Kotlin.Unit.Instance;
			});
		}
	}
}
