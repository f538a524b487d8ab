// Stand-in for the Xamarin runtime (Android.Runtime): attributes, JNI values and the JNIEnv entry points over the in-process VM.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Android.Headless;

namespace Android.Runtime
{
	[AttributeUsage (AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public class GeneratedEnumAttribute : Attribute
	{
		public GeneratedEnumAttribute () { }
	}

	public interface IJavaObject : System.IDisposable
	{
		IntPtr Handle { get; }
	}

	public static class JNIEnv
	{
		static unsafe object [] Args (IntPtr jmethod, JValue* parms) => Jvm.Args (Jvm.Id (jmethod).sig, parms);

		static unsafe object Call (IntPtr jobject, IntPtr jmethod, JValue* parms)
		{
			var o = Jvm.Get (jobject);
			var (_, name, sig, _) = Jvm.Id (jmethod);
			return Jvm.Invoke (o, o.Class, name + sig, Jvm.Args (sig, parms));
		}

		static unsafe object CallNonvirtual (IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms)
		{
			var (_, name, sig, _) = Jvm.Id (jmethod);
			return Jvm.Invoke (Jvm.Get (jobject), Jvm.ClassFromHandle (jclass), name + sig, Jvm.Args (sig, parms));
		}

		public static unsafe bool CallBooleanMethod (IntPtr jobject, IntPtr jmethod) => (bool) Call (jobject, jmethod, null);
		public static unsafe bool CallBooleanMethod (IntPtr jobject, IntPtr jmethod, JValue* parms) => (bool) Call (jobject, jmethod, parms);
		public static unsafe int CallIntMethod (IntPtr jobject, IntPtr jmethod) => (int) Call (jobject, jmethod, null);
		public static unsafe int CallIntMethod (IntPtr jobject, IntPtr jmethod, JValue* parms) => (int) Call (jobject, jmethod, parms);
		public static unsafe long CallLongMethod (IntPtr jobject, IntPtr jmethod) => (long) Call (jobject, jmethod, null);
		public static unsafe long CallLongMethod (IntPtr jobject, IntPtr jmethod, JValue* parms) => (long) Call (jobject, jmethod, parms);
		public static unsafe float CallFloatMethod (IntPtr jobject, IntPtr jmethod) => (float) Call (jobject, jmethod, null);
		public static unsafe float CallFloatMethod (IntPtr jobject, IntPtr jmethod, JValue* parms) => (float) Call (jobject, jmethod, parms);
		public static unsafe double CallDoubleMethod (IntPtr jobject, IntPtr jmethod) => (double) Call (jobject, jmethod, null);
		public static unsafe double CallDoubleMethod (IntPtr jobject, IntPtr jmethod, JValue* parms) => (double) Call (jobject, jmethod, parms);
		public static unsafe bool CallNonvirtualBooleanMethod (IntPtr jobject, IntPtr jclass, IntPtr jmethod) => (bool) CallNonvirtual (jobject, jclass, jmethod, null);
		public static unsafe bool CallNonvirtualBooleanMethod (IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => (bool) CallNonvirtual (jobject, jclass, jmethod, parms);
		public static unsafe int CallNonvirtualIntMethod (IntPtr jobject, IntPtr jclass, IntPtr jmethod) => (int) CallNonvirtual (jobject, jclass, jmethod, null);
		public static unsafe int CallNonvirtualIntMethod (IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => (int) CallNonvirtual (jobject, jclass, jmethod, parms);
		public static unsafe long CallNonvirtualLongMethod (IntPtr jobject, IntPtr jclass, IntPtr jmethod) => (long) CallNonvirtual (jobject, jclass, jmethod, null);
		public static unsafe long CallNonvirtualLongMethod (IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => (long) CallNonvirtual (jobject, jclass, jmethod, parms);
		public static unsafe float CallNonvirtualFloatMethod (IntPtr jobject, IntPtr jclass, IntPtr jmethod) => (float) CallNonvirtual (jobject, jclass, jmethod, null);
		public static unsafe float CallNonvirtualFloatMethod (IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => (float) CallNonvirtual (jobject, jclass, jmethod, parms);
		public static unsafe double CallNonvirtualDoubleMethod (IntPtr jobject, IntPtr jclass, IntPtr jmethod) => (double) CallNonvirtual (jobject, jclass, jmethod, null);
		public static unsafe double CallNonvirtualDoubleMethod (IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => (double) CallNonvirtual (jobject, jclass, jmethod, parms);
		public static unsafe IntPtr CallNonvirtualObjectMethod (IntPtr jobject, IntPtr jclass, IntPtr jmethod) => Jvm.HandleOf (CallNonvirtual (jobject, jclass, jmethod, null));
		public static unsafe IntPtr CallNonvirtualObjectMethod (IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => Jvm.HandleOf (CallNonvirtual (jobject, jclass, jmethod, parms));
		public static unsafe void CallNonvirtualVoidMethod (IntPtr jobject, IntPtr jclass, IntPtr jmethod) => CallNonvirtual (jobject, jclass, jmethod, null);
		public static unsafe void CallNonvirtualVoidMethod (IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => CallNonvirtual (jobject, jclass, jmethod, parms);
		public static unsafe IntPtr CallObjectMethod (IntPtr jobject, IntPtr jmethod) => Jvm.HandleOf (Call (jobject, jmethod, null));
		public static unsafe IntPtr CallObjectMethod (IntPtr jobject, IntPtr jmethod, JValue* parms) => Jvm.HandleOf (Call (jobject, jmethod, parms));
		public static unsafe void CallVoidMethod (IntPtr jobject, IntPtr jmethod) => Call (jobject, jmethod, null);
		public static unsafe void CallVoidMethod (IntPtr jobject, IntPtr jmethod, JValue* parms) => Call (jobject, jmethod, parms);

		public static unsafe void CallVoidMethod (IntPtr jobject, IntPtr jmethod, params JValue[] parms)
		{
			fixed (JValue* p = parms)
				Call (jobject, jmethod, p);
		}

		public static void CopyArray (IntPtr src, char[] dest) => Array.Copy ((Array) Jvm.ValueOf (src), dest, dest.Length);

		public static void CopyArray<T> (IntPtr src, T[] dest)
		{
			var a = (Array) Jvm.ValueOf (src);
			for (int i = 0; i < dest.Length; i++)
				dest [i] = (T) Jvm.ToClr (a.GetValue (i), typeof (T));
		}

		public static void CopyArray<T> (T[] src, IntPtr dest)
		{
			var a = (Array) Jvm.ValueOf (dest);
			for (int i = 0; i < src.Length; i++)
				a.SetValue (Jvm.FromClr (src [i]), i);
		}

		/// <summary>References are plain handles here: nothing to release.</summary>
		public static void DeleteGlobalRef (IntPtr jobject) { }
		/// <summary>References are plain handles here: nothing to release.</summary>
		public static void DeleteLocalRef (IntPtr jobject) { }

		public static IntPtr FindClass (string className, ref IntPtr cachedJniClassHandle)
		{
			if (cachedJniClassHandle == IntPtr.Zero)
				cachedJniClassHandle = FindClass (className);
			return cachedJniClassHandle;
		}

		public static IntPtr FindClass (string classname) => Jvm.ClassHandle (Jvm.FindClass (classname.Replace ('.', '/')));

		public static unsafe void FinishCreateInstance (IntPtr instance, IntPtr jclass, IntPtr constructorId, JValue* constructorParameters)
		{
			var (c, _, sig, _) = Jvm.Id (constructorId);
			Jvm.Construct (instance, c, sig, constructorParameters);
		}

		public static unsafe void FinishCreateInstance (IntPtr instance, string jniCtorSignature, JValue* constructorParameters)
		{
			Jvm.Construct (instance, Jvm.Get (instance).Class, jniCtorSignature, constructorParameters);
		}

		public static unsafe void FinishCreateInstance (IntPtr instance, string jniCtorSignature, params JValue[] constructorParameters)
		{
			fixed (JValue* p = constructorParameters)
				FinishCreateInstance (instance, jniCtorSignature, p);
		}

		public static Array? GetArray (IntPtr array_ptr, JniHandleOwnership transfer, Type? element_type = default)
		{
			var a = (Array) Jvm.ValueOf (array_ptr);
			return a == null ? null : (Array) Jvm.ToClr (a, (element_type ?? a.GetType ().GetElementType ()).MakeArrayType ());
		}

		public static bool GetBooleanField (IntPtr jobject, IntPtr jfieldID) => (bool) Jvm.FieldValue (jobject, jfieldID, null, false);
		public static int GetIntField (IntPtr jobject, IntPtr jfieldID) => (int) Jvm.FieldValue (jobject, jfieldID, null, false);
		public static long GetLongField (IntPtr jobject, IntPtr jfieldID) => (long) Jvm.FieldValue (jobject, jfieldID, null, false);
		public static float GetFloatField (IntPtr jobject, IntPtr jfieldID) => (float) Jvm.FieldValue (jobject, jfieldID, null, false);
		public static double GetDoubleField (IntPtr jobject, IntPtr jfieldID) => (double) Jvm.FieldValue (jobject, jfieldID, null, false);
		public static string GetClassNameFromInstance (IntPtr jobject) => Jvm.Get (jobject).Class.Name.Replace ('/', '.');
		public static IntPtr GetFieldID (IntPtr jclass, string name, string sig) => Jvm.MethodId (Jvm.ClassFromHandle (jclass), name, sig, true);
		public static string GetJniName (Type type) => Jvm.ClassFor (type).Name;
		public static IntPtr GetMethodID (IntPtr kls, string name, string signature) => Jvm.MethodId (Jvm.ClassFromHandle (kls), name, signature, false);
		public static IntPtr GetObjectClass (IntPtr jobject) => Jvm.ClassHandle (Jvm.Get (jobject).Class);
		public static IntPtr GetObjectField (IntPtr jobject, IntPtr jfieldID) => Jvm.HandleOf (Jvm.FieldValue (jobject, jfieldID, null, false));
		/// <summary>
		/// A null object gives false here, while JNI's IsInstanceOf returns true for null, since
		/// null can be cast to any class.
		/// </summary>
		public static bool IsInstanceOf (IntPtr obj, IntPtr clazz) => obj != IntPtr.Zero && Jvm.Get (obj).Class.IsAssignableTo (Jvm.ClassFromHandle (clazz));
		public static IntPtr NewArray (char[] array) => array == null ? IntPtr.Zero : Jvm.HandleOf (array.Clone ());
		/// <summary>
		/// Converted elements always land in an object[], so the Java array's class is
		/// [Ljava/lang/Object; even for primitive element types, unlike Xamarin, which creates a
		/// Java array of the matching primitive type.
		/// </summary>
		public static IntPtr NewArray<T> (T[]? array) => array == null ? IntPtr.Zero : Jvm.HandleOf (array.Select (e => Jvm.FromClr (e)).ToArray ());
		/// <summary>
		/// Returns the same handle rather than a new global reference; with DeleteGlobalRef doing
		/// nothing, the pair balances trivially.
		/// </summary>
		public static IntPtr NewGlobalRef (IntPtr jobject) => jobject;
		public static IntPtr NewString (string? text) => Jvm.HandleOf (text);
		/// <summary>
		/// The transfer argument is ignored, whereas Xamarin deletes the passed reference for
		/// TransferLocalRef; GetArray and the collection FromJniHandle methods ignore it the same
		/// way.
		/// </summary>
		public static string? GetString (IntPtr value, JniHandleOwnership transfer) => (string) Jvm.ValueOf (value);
		public static void SetField (IntPtr jobject, IntPtr jfieldID, IntPtr val) => Jvm.FieldValue (jobject, jfieldID, Jvm.ValueOf (val), true);
		public static void SetField (IntPtr jobject, IntPtr jfieldID, bool val) => Jvm.FieldValue (jobject, jfieldID, val, true);
		public static void SetField (IntPtr jobject, IntPtr jfieldID, int val) => Jvm.FieldValue (jobject, jfieldID, val, true);
		public static void SetField (IntPtr jobject, IntPtr jfieldID, long val) => Jvm.FieldValue (jobject, jfieldID, val, true);
		public static void SetField (IntPtr jobject, IntPtr jfieldID, float val) => Jvm.FieldValue (jobject, jfieldID, val, true);
		public static void SetField (IntPtr jobject, IntPtr jfieldID, double val) => Jvm.FieldValue (jobject, jfieldID, val, true);

		public static unsafe IntPtr StartCreateInstance (IntPtr jclass, IntPtr constructorId, JValue* constructorParameters) => Jvm.Allocate (Jvm.ClassFromHandle (jclass));
		public static unsafe IntPtr StartCreateInstance (Type type, string jniCtorSignature, JValue* constructorParameters) => Jvm.Allocate (Jvm.ClassFor (type));
		public static IntPtr StartCreateInstance (string jniClassName, string jniCtorSignature, params JValue[] constructorParameters) => Jvm.Allocate (Jvm.FindClass (jniClassName));
		public static IntPtr ToLocalJniHandle (IJavaObject? value) => value == null ? IntPtr.Zero : value.Handle;
	}

	public static class JNINativeWrapper
	{
		/// <summary>Callbacks run on the calling thread; the delegate is used as it is.</summary>
		public static Delegate CreateDelegate (Delegate dlg) => dlg;
	}

	[StructLayout (LayoutKind.Explicit)]
	public struct JValue
	{
		[FieldOffset (0)] internal byte z;
		[FieldOffset (0)] internal sbyte b;
		[FieldOffset (0)] internal char c;
		[FieldOffset (0)] internal short s;
		[FieldOffset (0)] internal int i;
		[FieldOffset (0)] internal long j;
		[FieldOffset (0)] internal float f;
		[FieldOffset (0)] internal double d;
		[FieldOffset (0)] internal IntPtr l;

		public JValue (IJavaObject value) : this () { l = value == null ? IntPtr.Zero : value.Handle; }
		public JValue (IntPtr value) : this () { l = value; }
		public JValue (double value) : this () { d = value; }
		public JValue (float value) : this () { f = value; }
		public JValue (int value) : this () { i = value; }
		public JValue (bool value) : this () { z = (byte) (value ? 1 : 0); }
		public JValue (long value) : this () { j = value; }
	}

	public class JavaCollection : Java.Lang.Object
	{
		internal static IList Elements (IntPtr handle)
		{
			var items = (IEnumerable) Jvm.ValueOf (handle);
			return items == null ? null : items.Cast<object> ().Select (e => Jvm.GetPeer (Jvm.HandleOf (e), typeof (Java.Lang.Object))).ToList ();
		}

		internal static IntPtr ToJava (IEnumerable items, bool set)
		{
			if (items == null)
				return IntPtr.Zero;
			var values = items.Cast<object> ().Select (Jvm.FromClr);
			return Jvm.HandleOf (set ? (object) new HashSet<object> (values, ReferenceEqualityComparer.Instance) : values.ToList ());
		}

		/// <summary>
		/// Returns a detached List of peers copied at call time, not Xamarin's wrapper over the
		/// Java object, so later changes on either side do not show on the other.
		/// </summary>
		public static System.Collections.ICollection? FromJniHandle (IntPtr handle, JniHandleOwnership transfer) => Elements (handle);
		public static IntPtr ToLocalJniHandle (System.Collections.ICollection? items) => ToJava (items, false);
	}

	public class JavaList : Java.Lang.Object
	{
		public static System.Collections.IList? FromJniHandle (IntPtr handle, JniHandleOwnership transfer) => JavaCollection.Elements (handle);
		public static IntPtr ToLocalJniHandle (System.Collections.IList? items) => JavaCollection.ToJava (items, false);
	}

	public class JavaSet : Java.Lang.Object
	{
		public static System.Collections.ICollection? FromJniHandle (IntPtr handle, JniHandleOwnership transfer) => JavaCollection.Elements (handle);
		public static IntPtr ToLocalJniHandle (System.Collections.ICollection? items) => JavaCollection.ToJava (items, true);
	}

	/// <summary>
	/// Xamarin's enum also has TransferGlobalRef, which this stub leaves out.
	/// </summary>
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1,
	}

	[AttributeUsage (AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute (string name)
		{
			Name = name;
		}

		public RegisterAttribute (string name, string signature, string connector)
		{
			Name = name;
			Signature = signature;
			Connector = connector;
		}

		public string Name { get; }
		public string Signature { get; }
		public string Connector { get; }
		public bool DoNotGenerateAcw { get; set; }
	}
}
