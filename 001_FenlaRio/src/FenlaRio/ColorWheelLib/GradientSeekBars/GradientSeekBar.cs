// The binding of the colour-wheel library's GradientSeekBar (com.fenlario.colorwheel.gradientseekbar), as the binding generator writes one.
using Android.Content;
using Android.Runtime;
using Android.Util;
using System;
using Java.Interop;

namespace FenlaRio.ColorWheelLib.GradientSeekBars
{
	/// <summary>
	/// The bound seek bar that picks a colour on a gradient from a start colour to an end colour.
	/// </summary>
	[Register("com/fenlario/colorwheel/gradientseekbar/GradientSeekBar", DoNotGenerateAcw = true)]
	public class GradientSeekBar : global::Android.Views.View
	{
		static readonly JniPeerMembers _members = new XAPeerMembers("com/fenlario/colorwheel/gradientseekbar/GradientSeekBar", typeof(GradientSeekBar));

		public override JniPeerMembers JniPeerMembers
		{
			get { return _members; }
		}

		protected override IntPtr ThresholdClass
		{
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override Type ThresholdType
		{
			get { return _members.ManagedPeerType; }
		}

		protected GradientSeekBar(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		[Register(".ctor", "(Landroid/content/Context;Landroid/util/AttributeSet;)V", "")]
		public unsafe GradientSeekBar(Context context, IAttributeSet attrs)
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
		/// The listener gets the offset (a java.lang.Float) and the packed argb (a java.lang.Integer).
		/// </summary>
		public unsafe global::Kotlin.Jvm.Functions.IFunction2 ColorChangeListener
		{
			[Register("getColorChangeListener", "()Lkotlin/jvm/functions/Function2;", "")]
			get
			{
				var result = _members.InstanceMethods.InvokeNonvirtualObjectMethod("getColorChangeListener.()Lkotlin/jvm/functions/Function2;", this, null);
				return global::Java.Lang.Object.GetObject<global::Kotlin.Jvm.Functions.IFunction2>(result.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[Register("setColorChangeListener", "(Lkotlin/jvm/functions/Function2;)V", "")]
			set
			{
				JniArgumentValue* args = stackalloc JniArgumentValue[1];
				args[0] = new JniArgumentValue(value == null ? IntPtr.Zero : value.Handle);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod("setColorChangeListener.(Lkotlin/jvm/functions/Function2;)V", this, args);
				GC.KeepAlive(value);
			}
		}

		/// <summary>
		/// The packed colour at the current offset.
		/// </summary>
		public unsafe int Argb
		{
			[Register("getArgb", "()I", "")]
			get
			{
				return _members.InstanceMethods.InvokeNonvirtualInt32Method("getArgb.()I", this, null);
			}
		}

		/// <summary>
		/// The position on the gradient, from 0 (start colour) to 1 (end colour); the Java side
		/// keeps it in that range.
		/// </summary>
		public unsafe float Offset
		{
			[Register("getOffset", "()F", "")]
			get
			{
				return _members.InstanceMethods.InvokeNonvirtualSingleMethod("getOffset.()F", this, null);
			}
			[Register("setOffset", "(F)V", "")]
			set
			{
				JniArgumentValue* args = stackalloc JniArgumentValue[1];
				args[0] = new JniArgumentValue(value);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod("setOffset.(F)V", this, args);
			}
		}

		/// <summary>
		/// Makes the gradient run from black to the given colour.
		/// </summary>
		[Register("setBlackToColor", "(I)V", "")]
		public unsafe void SetBlackToColor(int color)
		{
			JniArgumentValue* args = stackalloc JniArgumentValue[1];
			args[0] = new JniArgumentValue(color);
			_members.InstanceMethods.InvokeNonvirtualVoidMethod("setBlackToColor.(I)V", this, args);
		}

		/// <summary>
		/// Replaces any listener already set; there is one listener slot, shared with the
		/// ColorChangeListener property.
		/// </summary>
		public void SetOnColorChangeListener(Action<float, int> onColorChange)
		{
			this.ColorChangeListener = new global::FenlaRio.ColorWheelLib.Implementors.KtFunction2<global::Java.Lang.Float, global::Java.Lang.Integer, global::Kotlin.Unit>((offset, argb) =>
			{
				onColorChange?.Invoke(offset.FloatValue(), argb.IntValue());
				return global::Kotlin.Unit.Instance;
			});
		}
	}
}
