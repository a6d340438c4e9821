/*
 * Wraps a Java object implementing com.google.android.material.datepicker.DateSelector so managed
 * code can use it as IDateSelector, and holds the static callbacks through which Java reaches a
 * managed IDateSelector. Managed-to-Java calls look up a JNI method ID on class_ref on first use,
 * pack arguments into a stack-allocated JValue array, call through JNIEnv on Handle, and turn the
 * returned reference into a managed string, collection or peer. Java-to-managed calls enter an n_
 * method, which resolves the managed peer for native__this, forwards to the interface member and
 * converts the result back to a JNI value. The constructor must set class_ref before any member
 * runs, since every method ID lookup uses it.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace Google.Android.Material.DatePicker
{
	/// <summary>
	/// Binds this type to the Java interface name; DoNotGenerateAcw means no Java callable wrapper
	/// is produced for it, so it only wraps Java instances that already exist.
	/// </summary>
	[global::Android.Runtime.RegisterAttribute ("com/google/android/material/datepicker/DateSelector", DoNotGenerateAcw=true)]
	internal class IDateSelectorInvoker : global::Java.Lang.Object, global::Google.Android.Material.DatePicker.IDateSelector {
		/// <summary>
		/// Global reference to the concrete runtime class of the wrapped instance, set once in the
		/// constructor; every GetMethodID lookup below runs against it.
		/// </summary>
		IntPtr class_ref;
		/// <summary>
		/// Pairs the Java interface name with this managed type; java_class_ref and ThresholdType
		/// both read from it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/google/android/material/datepicker/DateSelector", typeof (IDateSelectorInvoker));

		/// <summary>
		/// The DateSelector interface class itself, as opposed to class_ref; in this type only
		/// Validate uses it, for the instance check.
		/// </summary>
		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Gives the base class the runtime class held in class_ref rather than the interface
		/// class.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// Reports the managed type recorded in _members.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Resolves or creates the managed IDateSelector for a raw handle; transfer decides whether
		/// the result takes over that reference or leaves it with the caller.
		/// </summary>
		public static new global::Google.Android.Material.DatePicker.IDateSelector? GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Google.Android.Material.DatePicker.IDateSelector> (handle, transfer);
		}

		/// <summary>
		/// Runs as the base constructor argument, so a handle to an object that is not a
		/// DateSelector is rejected with InvalidCastException, naming its actual Java class, before
		/// any wrapper state is set up.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "com.google.android.material.datepicker.DateSelector"));
			return handle;
		}

		public IDateSelectorInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass returns a local reference that is only valid in the current native
			// frame, so it is promoted to a global reference for class_ref and the local one is
			// freed at once; keeping it would occupy a slot in the local reference table.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		/// <summary>
		/// Cached delegate for the getDefaultTitleResId callback; null until its handler is first
		/// requested.
		/// </summary>
		static Delegate? cb_getDefaultTitleResId;
#pragma warning disable 0169
		/// <summary>
		/// Creates the delegate only on the first call and returns the same instance afterwards, so
		/// repeated lookups share one delegate for n_GetDefaultTitleResId.
		/// </summary>
		static Delegate GetGetDefaultTitleResIdHandler ()
		{
			if (cb_getDefaultTitleResId == null)
				cb_getDefaultTitleResId = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetDefaultTitleResId);
			return cb_getDefaultTitleResId;
		}

		/// <summary>
		/// Entry point when Java calls getDefaultTitleResId; native__this is borrowed from the
		/// caller, hence DoNotTransfer, and the int goes back unchanged.
		/// </summary>
		static int n_GetDefaultTitleResId (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.DatePicker.IDateSelector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.DefaultTitleResId;
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID cache; IntPtr.Zero means it has not been looked up on class_ref yet.
		/// </summary>
		IntPtr id_getDefaultTitleResId;
		public int DefaultTitleResId {
			get {
				if (id_getDefaultTitleResId == IntPtr.Zero)
					id_getDefaultTitleResId = JNIEnv.GetMethodID (class_ref, "getDefaultTitleResId", "()I");
				return JNIEnv.CallIntMethod (Handle, id_getDefaultTitleResId);
			}
		}

		/// <summary>
		/// Delegate cache for the getError callback, filled on first request like the others.
		/// </summary>
		static Delegate? cb_getError;
#pragma warning disable 0169
		static Delegate GetGetErrorHandler ()
		{
			if (cb_getError == null)
				cb_getError = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetError);
			return cb_getError;
		}

		static IntPtr n_GetError (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.DatePicker.IDateSelector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The managed string is copied into a new Java string, and that local reference
			// becomes the value Java receives.
			return JNIEnv.NewString (__this.Error);
		}
#pragma warning restore 0169

		IntPtr id_getError;
		public unsafe string? Error {
			get {
				if (id_getError == IntPtr.Zero)
					id_getError = JNIEnv.GetMethodID (class_ref, "getError", "()Ljava/lang/String;");
				// TransferLocalRef lets GetString take over the local reference CallObjectMethod
				// returned and release it after reading the characters.
				return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getError), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Delegate cache for the isSelectionComplete callback.
		/// </summary>
		static Delegate? cb_isSelectionComplete;
#pragma warning disable 0169
		static Delegate GetIsSelectionCompleteHandler ()
		{
			if (cb_isSelectionComplete == null)
				cb_isSelectionComplete = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsSelectionComplete);
			return cb_isSelectionComplete;
		}

		static bool n_IsSelectionComplete (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.DatePicker.IDateSelector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The managed bool is returned directly as the JNI boolean result.
			return __this.IsSelectionComplete;
		}
#pragma warning restore 0169

		IntPtr id_isSelectionComplete;
		public bool IsSelectionComplete {
			get {
				if (id_isSelectionComplete == IntPtr.Zero)
					id_isSelectionComplete = JNIEnv.GetMethodID (class_ref, "isSelectionComplete", "()Z");
				// Signature ()Z returns a Java boolean, read through CallBooleanMethod.
				return JNIEnv.CallBooleanMethod (Handle, id_isSelectionComplete);
			}
		}

		/// <summary>
		/// Delegate cache for the getSelectedDays callback.
		/// </summary>
		static Delegate? cb_getSelectedDays;
#pragma warning disable 0169
		static Delegate GetGetSelectedDaysHandler ()
		{
			if (cb_getSelectedDays == null)
				cb_getSelectedDays = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetSelectedDays);
			return cb_getSelectedDays;
		}

		static IntPtr n_GetSelectedDays (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.DatePicker.IDateSelector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Converts the managed collection of Long into a local Java collection handle that
			// Java receives as the return value.
			return JavaCollection<global::Java.Lang.Long>.ToLocalJniHandle (__this.SelectedDays);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID cache for getSelectedDays, filled on first read.
		/// </summary>
		IntPtr id_getSelectedDays;
		public unsafe global::System.Collections.Generic.ICollection<global::Java.Lang.Long> SelectedDays {
			get {
				if (id_getSelectedDays == IntPtr.Zero)
					id_getSelectedDays = JNIEnv.GetMethodID (class_ref, "getSelectedDays", "()Ljava/util/Collection;");
				// The java.util.Collection from getSelectedDays is exposed as an ICollection of
				// Java Long values; TransferLocalRef gives FromJniHandle ownership of the returned
				// local reference.
				return JavaCollection<global::Java.Lang.Long>.FromJniHandle (JNIEnv.CallObjectMethod (Handle, id_getSelectedDays), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Delegate cache for the getSelectedRanges callback.
		/// </summary>
		static Delegate? cb_getSelectedRanges;
#pragma warning disable 0169
		static Delegate GetGetSelectedRangesHandler ()
		{
			if (cb_getSelectedRanges == null)
				cb_getSelectedRanges = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetSelectedRanges);
			return cb_getSelectedRanges;
		}

		static IntPtr n_GetSelectedRanges (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.DatePicker.IDateSelector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Same conversion as for selected days, but the elements are AndroidX Pair objects
			// describing ranges.
			return JavaCollection<global::AndroidX.Core.Util.Pair>.ToLocalJniHandle (__this.SelectedRanges);
		}
#pragma warning restore 0169

		IntPtr id_getSelectedRanges;
		public unsafe global::System.Collections.Generic.ICollection<global::AndroidX.Core.Util.Pair> SelectedRanges {
			get {
				if (id_getSelectedRanges == IntPtr.Zero)
					id_getSelectedRanges = JNIEnv.GetMethodID (class_ref, "getSelectedRanges", "()Ljava/util/Collection;");
				// Returns the ranges as an ICollection of AndroidX Pair, with ownership of the
				// local reference passed to FromJniHandle.
				return JavaCollection<global::AndroidX.Core.Util.Pair>.FromJniHandle (JNIEnv.CallObjectMethod (Handle, id_getSelectedRanges), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Delegate cache for the getSelection callback; the setter has its own cache below.
		/// </summary>
		static Delegate? cb_getSelection;
#pragma warning disable 0169
		static Delegate GetGetSelectionHandler ()
		{
			if (cb_getSelection == null)
				cb_getSelection = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetSelection);
			return cb_getSelection;
		}

		static IntPtr n_GetSelection (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.DatePicker.IDateSelector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// ToLocalJniHandle yields a local reference for the managed selection, which Java
			// receives as the result.
			return JNIEnv.ToLocalJniHandle (__this.Selection);
		}
#pragma warning restore 0169

		/// <summary>
		/// Delegate cache for the setSelection callback.
		/// </summary>
		static Delegate? cb_setSelection_Ljava_lang_Object_;
#pragma warning disable 0169
		static Delegate GetSetSelection_Ljava_lang_Object_Handler ()
		{
			if (cb_setSelection_Ljava_lang_Object_ == null)
				cb_setSelection_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetSelection_Ljava_lang_Object_);
			return cb_setSelection_Ljava_lang_Object_;
		}

		static void n_SetSelection_Ljava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_selection)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.DatePicker.IDateSelector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The incoming selection is borrowed and surfaced as a plain Java.Lang.Object because
			// the Java method takes Object.
			var selection = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_selection, JniHandleOwnership.DoNotTransfer);
			__this.Selection = selection;
		}
#pragma warning restore 0169

		/// <summary>
		/// Getter and setter each keep their own method ID, so reading Selection never resolves
		/// setSelection and vice versa.
		/// </summary>
		IntPtr id_getSelection;
		IntPtr id_setSelection_Ljava_lang_Object_;
		/// <summary>
		/// Typed as Java.Lang.Object because the Java getter and setter use Object; callers must
		/// cast to the concrete selection type they expect.
		/// </summary>
		public unsafe global::Java.Lang.Object? Selection {
			get {
				if (id_getSelection == IntPtr.Zero)
					id_getSelection = JNIEnv.GetMethodID (class_ref, "getSelection", "()Ljava/lang/Object;");
				// The returned local reference is handed to GetObject, which resolves the managed
				// peer for it.
				return global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (JNIEnv.CallObjectMethod (Handle, id_getSelection), JniHandleOwnership.TransferLocalRef);
			}
			set {
				if (id_setSelection_Ljava_lang_Object_ == IntPtr.Zero)
					id_setSelection_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "setSelection", "(Ljava/lang/Object;)V");
				// Unlike the other members, which pass an existing Handle, the setter creates a
				// new local reference for value, so it must delete it after the call; without
				// DeleteLocalRef each assignment would leave one local reference behind.
				IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
				// One JValue slot for the single argument; stackalloc keeps it on the stack only
				// for this call, which is why the member is unsafe.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_value);
				JNIEnv.CallVoidMethod (Handle, id_setSelection_Ljava_lang_Object_, __args);
				JNIEnv.DeleteLocalRef (native_value);
			}
		}

		/// <summary>
		/// Delegate cache for the getDefaultThemeResId callback.
		/// </summary>
		static Delegate? cb_getDefaultThemeResId_Landroid_content_Context_;
#pragma warning disable 0169
		static Delegate GetGetDefaultThemeResId_Landroid_content_Context_Handler ()
		{
			if (cb_getDefaultThemeResId_Landroid_content_Context_ == null)
				cb_getDefaultThemeResId_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, int>) n_GetDefaultThemeResId_Landroid_content_Context_);
			return cb_getDefaultThemeResId_Landroid_content_Context_;
		}

		static int n_GetDefaultThemeResId_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_context)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.DatePicker.IDateSelector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The context handle is borrowed from Java and resolved to its managed peer before the
			// interface method is called.
			var context = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_context, JniHandleOwnership.DoNotTransfer);
			int __ret = __this.GetDefaultThemeResId (context);
			return __ret;
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID cache for getDefaultThemeResId, looked up by name and full JNI signature.
		/// </summary>
		IntPtr id_getDefaultThemeResId_Landroid_content_Context_;
		public unsafe int GetDefaultThemeResId (global::Android.Content.Context? context)
		{
			if (id_getDefaultThemeResId_Landroid_content_Context_ == IntPtr.Zero)
				id_getDefaultThemeResId_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "getDefaultThemeResId", "(Landroid/content/Context;)I");
			JValue* __args = stackalloc JValue [1];
			// A null context becomes IntPtr.Zero, a Java null; otherwise the context's existing
			// handle is passed and no new reference is created, so nothing needs deleting
			// afterwards.
			__args [0] = new JValue (context == null ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
			return JNIEnv.CallIntMethod (Handle, id_getDefaultThemeResId_Landroid_content_Context_, __args);
		}

		/// <summary>
		/// Delegate cache for the getSelectionContentDescription callback.
		/// </summary>
		static Delegate? cb_getSelectionContentDescription_Landroid_content_Context_;
#pragma warning disable 0169
		static Delegate GetGetSelectionContentDescription_Landroid_content_Context_Handler ()
		{
			if (cb_getSelectionContentDescription_Landroid_content_Context_ == null)
				cb_getSelectionContentDescription_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_GetSelectionContentDescription_Landroid_content_Context_);
			return cb_getSelectionContentDescription_Landroid_content_Context_;
		}

		static IntPtr n_GetSelectionContentDescription_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_context)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.DatePicker.IDateSelector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var context = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_context, JniHandleOwnership.DoNotTransfer);
			// The managed result is copied into a new Java string for the return value.
			string? __ret = __this.GetSelectionContentDescription (context);
			return JNIEnv.NewString (__ret);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID cache for getSelectionContentDescription.
		/// </summary>
		IntPtr id_getSelectionContentDescription_Landroid_content_Context_;
		public unsafe string? GetSelectionContentDescription (global::Android.Content.Context? context)
		{
			if (id_getSelectionContentDescription_Landroid_content_Context_ == IntPtr.Zero)
				id_getSelectionContentDescription_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "getSelectionContentDescription", "(Landroid/content/Context;)Ljava/lang/String;");
			JValue* __args = stackalloc JValue [1];
			// A null context is passed on as a Java null, as in GetDefaultThemeResId.
			__args [0] = new JValue (context == null ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
			// The Java string result is read and its local reference released by GetString through
			// TransferLocalRef.
			return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getSelectionContentDescription_Landroid_content_Context_, __args), JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Delegate cache for the getSelectionDisplayString callback.
		/// </summary>
		static Delegate? cb_getSelectionDisplayString_Landroid_content_Context_;
#pragma warning disable 0169
		static Delegate GetGetSelectionDisplayString_Landroid_content_Context_Handler ()
		{
			if (cb_getSelectionDisplayString_Landroid_content_Context_ == null)
				cb_getSelectionDisplayString_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_GetSelectionDisplayString_Landroid_content_Context_);
			return cb_getSelectionDisplayString_Landroid_content_Context_;
		}

		static IntPtr n_GetSelectionDisplayString_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_context)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.DatePicker.IDateSelector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var context = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_context, JniHandleOwnership.DoNotTransfer);
			// Mirrors the content description callback but calls GetSelectionDisplayString on the
			// managed implementation.
			string? __ret = __this.GetSelectionDisplayString (context);
			return JNIEnv.NewString (__ret);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID cache for getSelectionDisplayString.
		/// </summary>
		IntPtr id_getSelectionDisplayString_Landroid_content_Context_;
		public unsafe string? GetSelectionDisplayString (global::Android.Content.Context? context)
		{
			if (id_getSelectionDisplayString_Landroid_content_Context_ == IntPtr.Zero)
				id_getSelectionDisplayString_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "getSelectionDisplayString", "(Landroid/content/Context;)Ljava/lang/String;");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (context == null ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
			// Same pattern as GetSelectionContentDescription: one Context argument, with the
			// string result converted and its reference released.
			return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getSelectionDisplayString_Landroid_content_Context_, __args), JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Delegate cache for the onCreateTextInputView callback, whose name encodes all five
		/// parameter types.
		/// </summary>
		static Delegate? cb_onCreateTextInputView_Landroid_view_LayoutInflater_Landroid_view_ViewGroup_Landroid_os_Bundle_Lcom_google_android_material_datepicker_CalendarConstraints_Lcom_google_android_material_datepicker_OnSelectionChangedListener_;
#pragma warning disable 0169
		/// <summary>
		/// Delegate type lists seven pointers in and one out: the JNI environment, the target
		/// object, five arguments and the returned view handle.
		/// </summary>
		static Delegate GetOnCreateTextInputView_Landroid_view_LayoutInflater_Landroid_view_ViewGroup_Landroid_os_Bundle_Lcom_google_android_material_datepicker_CalendarConstraints_Lcom_google_android_material_datepicker_OnSelectionChangedListener_Handler ()
		{
			if (cb_onCreateTextInputView_Landroid_view_LayoutInflater_Landroid_view_ViewGroup_Landroid_os_Bundle_Lcom_google_android_material_datepicker_CalendarConstraints_Lcom_google_android_material_datepicker_OnSelectionChangedListener_ == null)
				cb_onCreateTextInputView_Landroid_view_LayoutInflater_Landroid_view_ViewGroup_Landroid_os_Bundle_Lcom_google_android_material_datepicker_CalendarConstraints_Lcom_google_android_material_datepicker_OnSelectionChangedListener_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_OnCreateTextInputView_Landroid_view_LayoutInflater_Landroid_view_ViewGroup_Landroid_os_Bundle_Lcom_google_android_material_datepicker_CalendarConstraints_Lcom_google_android_material_datepicker_OnSelectionChangedListener_);
			return cb_onCreateTextInputView_Landroid_view_LayoutInflater_Landroid_view_ViewGroup_Landroid_os_Bundle_Lcom_google_android_material_datepicker_CalendarConstraints_Lcom_google_android_material_datepicker_OnSelectionChangedListener_;
		}

		/// <summary>
		/// Each of the five argument handles is borrowed from Java, so all are resolved with
		/// DoNotTransfer before the managed implementation builds the view.
		/// </summary>
		static IntPtr n_OnCreateTextInputView_Landroid_view_LayoutInflater_Landroid_view_ViewGroup_Landroid_os_Bundle_Lcom_google_android_material_datepicker_CalendarConstraints_Lcom_google_android_material_datepicker_OnSelectionChangedListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_inflater, IntPtr native_root, IntPtr native_savedInstanceState, IntPtr native_constraints, IntPtr native_listener)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.DatePicker.IDateSelector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var inflater = global::Java.Lang.Object.GetObject<global::Android.Views.LayoutInflater> (native_inflater, JniHandleOwnership.DoNotTransfer);
			var root = global::Java.Lang.Object.GetObject<global::Android.Views.ViewGroup> (native_root, JniHandleOwnership.DoNotTransfer);
			var savedInstanceState = global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (native_savedInstanceState, JniHandleOwnership.DoNotTransfer);
			var constraints = global::Java.Lang.Object.GetObject<global::Google.Android.Material.DatePicker.CalendarConstraints> (native_constraints, JniHandleOwnership.DoNotTransfer);
			var listener = global::Java.Lang.Object.GetObject<global::Google.Android.Material.DatePicker.OnSelectionChangedListener> (native_listener, JniHandleOwnership.DoNotTransfer);
			global::Android.Views.View? __ret = __this.OnCreateTextInputView (inflater, root, savedInstanceState, constraints, listener);
			// The view created by the managed implementation is handed back to Java as a local
			// reference.
			return JNIEnv.ToLocalJniHandle (__ret);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID cache for onCreateTextInputView.
		/// </summary>
		IntPtr id_onCreateTextInputView_Landroid_view_LayoutInflater_Landroid_view_ViewGroup_Landroid_os_Bundle_Lcom_google_android_material_datepicker_CalendarConstraints_Lcom_google_android_material_datepicker_OnSelectionChangedListener_;
		public unsafe global::Android.Views.View? OnCreateTextInputView (global::Android.Views.LayoutInflater? inflater, global::Android.Views.ViewGroup? root, global::Android.OS.Bundle? savedInstanceState, global::Google.Android.Material.DatePicker.CalendarConstraints? constraints, global::Google.Android.Material.DatePicker.OnSelectionChangedListener? listener)
		{
			if (id_onCreateTextInputView_Landroid_view_LayoutInflater_Landroid_view_ViewGroup_Landroid_os_Bundle_Lcom_google_android_material_datepicker_CalendarConstraints_Lcom_google_android_material_datepicker_OnSelectionChangedListener_ == IntPtr.Zero)
				id_onCreateTextInputView_Landroid_view_LayoutInflater_Landroid_view_ViewGroup_Landroid_os_Bundle_Lcom_google_android_material_datepicker_CalendarConstraints_Lcom_google_android_material_datepicker_OnSelectionChangedListener_ = JNIEnv.GetMethodID (class_ref, "onCreateTextInputView", "(Landroid/view/LayoutInflater;Landroid/view/ViewGroup;Landroid/os/Bundle;Lcom/google/android/material/datepicker/CalendarConstraints;Lcom/google/android/material/datepicker/OnSelectionChangedListener;)Landroid/view/View;");
			// Five JValue slots in the exact order of the JNI signature (inflater, root, saved
			// state, constraints, listener); a mismatch between slot order and signature would
			// pass arguments to the wrong parameters.
			JValue* __args = stackalloc JValue [5];
			__args [0] = new JValue (inflater == null ? IntPtr.Zero : ((global::Java.Lang.Object) inflater).Handle);
			__args [1] = new JValue (root == null ? IntPtr.Zero : ((global::Java.Lang.Object) root).Handle);
			__args [2] = new JValue (savedInstanceState == null ? IntPtr.Zero : ((global::Java.Lang.Object) savedInstanceState).Handle);
			__args [3] = new JValue (constraints == null ? IntPtr.Zero : ((global::Java.Lang.Object) constraints).Handle);
			__args [4] = new JValue (listener == null ? IntPtr.Zero : ((global::Java.Lang.Object) listener).Handle);
			// The returned view's local reference is handed to GetObject, which resolves its
			// managed View peer.
			return global::Java.Lang.Object.GetObject<global::Android.Views.View> (JNIEnv.CallObjectMethod (Handle, id_onCreateTextInputView_Landroid_view_LayoutInflater_Landroid_view_ViewGroup_Landroid_os_Bundle_Lcom_google_android_material_datepicker_CalendarConstraints_Lcom_google_android_material_datepicker_OnSelectionChangedListener_, __args), JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Delegate cache for the select callback.
		/// </summary>
		static Delegate? cb_select_J;
#pragma warning disable 0169
		static Delegate GetSelect_JHandler ()
		{
			if (cb_select_J == null)
				cb_select_J = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, long>) n_Select_J);
			return cb_select_J;
		}

		/// <summary>
		/// The day arrives as a 64-bit Java long and is passed to Select unchanged.
		/// </summary>
		static void n_Select_J (IntPtr jnienv, IntPtr native__this, long day)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.DatePicker.IDateSelector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.Select (day);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID cache for select.
		/// </summary>
		IntPtr id_select_J;
		public unsafe void Select (long day)
		{
			if (id_select_J == IntPtr.Zero)
				id_select_J = JNIEnv.GetMethodID (class_ref, "select", "(J)V");
			JValue* __args = stackalloc JValue [1];
			// The day value goes through as a Java long with no conversion.
			__args [0] = new JValue (day);
			JNIEnv.CallVoidMethod (Handle, id_select_J, __args);
		}

		/// <summary>
		/// Delegate cache for the setTextInputFormat callback.
		/// </summary>
		static Delegate? cb_setTextInputFormat_Ljava_text_SimpleDateFormat_;
#pragma warning disable 0169
		static Delegate GetSetTextInputFormat_Ljava_text_SimpleDateFormat_Handler ()
		{
			if (cb_setTextInputFormat_Ljava_text_SimpleDateFormat_ == null)
				cb_setTextInputFormat_Ljava_text_SimpleDateFormat_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetTextInputFormat_Ljava_text_SimpleDateFormat_);
			return cb_setTextInputFormat_Ljava_text_SimpleDateFormat_;
		}

		static void n_SetTextInputFormat_Ljava_text_SimpleDateFormat_ (IntPtr jnienv, IntPtr native__this, IntPtr native_format)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.DatePicker.IDateSelector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The borrowed format handle is resolved to a managed SimpleDateFormat before
			// forwarding.
			var format = global::Java.Lang.Object.GetObject<global::Java.Text.SimpleDateFormat> (native_format, JniHandleOwnership.DoNotTransfer);
			__this.SetTextInputFormat (format);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID cache for setTextInputFormat.
		/// </summary>
		IntPtr id_setTextInputFormat_Ljava_text_SimpleDateFormat_;
		public unsafe void SetTextInputFormat (global::Java.Text.SimpleDateFormat? format)
		{
			if (id_setTextInputFormat_Ljava_text_SimpleDateFormat_ == IntPtr.Zero)
				id_setTextInputFormat_Ljava_text_SimpleDateFormat_ = JNIEnv.GetMethodID (class_ref, "setTextInputFormat", "(Ljava/text/SimpleDateFormat;)V");
			JValue* __args = stackalloc JValue [1];
			// A null format is sent as a Java null; otherwise its existing handle is passed.
			__args [0] = new JValue (format == null ? IntPtr.Zero : ((global::Java.Lang.Object) format).Handle);
			JNIEnv.CallVoidMethod (Handle, id_setTextInputFormat_Ljava_text_SimpleDateFormat_, __args);
		}

		/// <summary>
		/// Delegate cache for the describeContents callback from the Parcelable contract.
		/// </summary>
		static Delegate? cb_describeContents;
#pragma warning disable 0169
		static Delegate GetDescribeContentsHandler ()
		{
			if (cb_describeContents == null)
				cb_describeContents = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_DescribeContents);
			return cb_describeContents;
		}

		static int n_DescribeContents (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.DatePicker.IDateSelector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Returns the managed implementation's result straight to Java as an int.
			return __this.DescribeContents ();
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID cache for describeContents.
		/// </summary>
		IntPtr id_describeContents;
		public int DescribeContents ()
		{
			if (id_describeContents == IntPtr.Zero)
				id_describeContents = JNIEnv.GetMethodID (class_ref, "describeContents", "()I");
			return JNIEnv.CallIntMethod (Handle, id_describeContents);
		}

		static Delegate? cb_writeToParcel_Landroid_os_Parcel_I;
#pragma warning disable 0169
		static Delegate GetWriteToParcel_Landroid_os_Parcel_IHandler ()
		{
			if (cb_writeToParcel_Landroid_os_Parcel_I == null)
				cb_writeToParcel_Landroid_os_Parcel_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, int>) n_WriteToParcel_Landroid_os_Parcel_I);
			return cb_writeToParcel_Landroid_os_Parcel_I;
		}

		static void n_WriteToParcel_Landroid_os_Parcel_I (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int p1)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Google.Android.Material.DatePicker.IDateSelector> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The parcel handle is borrowed from Java and resolved to its managed Parcel peer.
			var p0 = global::Java.Lang.Object.GetObject<global::Android.OS.Parcel> (native_p0, JniHandleOwnership.DoNotTransfer);
			// The raw int flags are cast to ParcelableWriteFlags with no check, so bits with no
			// named value are still passed through unchanged.
			global::Android.OS.ParcelableWriteFlags p1_parcelableWriteFlags = (global::Android.OS.ParcelableWriteFlags) p1;
			__this.WriteToParcel (p0, p1_parcelableWriteFlags);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID cache for writeToParcel.
		/// </summary>
		IntPtr id_writeToParcel_Landroid_os_Parcel_I;
		public unsafe void WriteToParcel (global::Android.OS.Parcel? p0, global::Android.OS.ParcelableWriteFlags p1)
		{
			if (id_writeToParcel_Landroid_os_Parcel_I == IntPtr.Zero)
				id_writeToParcel_Landroid_os_Parcel_I = JNIEnv.GetMethodID (class_ref, "writeToParcel", "(Landroid/os/Parcel;I)V");
			// Two JValue slots: the parcel handle followed by the flags.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			__args [1] = new JValue ((int) p1);
			JNIEnv.CallVoidMethod (Handle, id_writeToParcel_Landroid_os_Parcel_I, __args);
		}

	}
}
