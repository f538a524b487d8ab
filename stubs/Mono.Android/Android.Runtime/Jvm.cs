// Stand-in for the Java VM behind Xamarin's JNIEnv: tables of classes, objects and method ids, dispatching to C# classes that stand for Java classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.Runtime;

namespace Android.Headless
{
	/// <summary>Marks a C# class that implements a Java class on the Java side of the VM.</summary>
	[AttributeUsage (AttributeTargets.Class)]
	public sealed class JavaClassAttribute : Attribute
	{
		public JavaClassAttribute (string name, string super = "java/lang/Object", params string[] interfaces)
		{
			Name = name;
			Super = super;
			Interfaces = interfaces;
		}

		public string Name { get; }
		public string Super { get; }
		public string[] Interfaces { get; }
	}

	/// <summary>Marks a method (or, with name "&lt;init&gt;", a constructor) of a [JavaClass] type as the Java method name+signature.</summary>
	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Constructor)]
	public sealed class JavaMethodAttribute : Attribute
	{
		public JavaMethodAttribute (string name, string signature)
		{
			Name = name;
			Signature = signature;
		}

		public string Name { get; }
		public string Signature { get; }
	}

	/// <summary>Marks a field or property of a [JavaClass] type as a Java field.</summary>
	[AttributeUsage (AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class JavaFieldAttribute : Attribute
	{
		public JavaFieldAttribute (string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	public sealed class JClass
	{
		internal JClass (string name)
		{
			Name = name;
		}

		public string Name { get; }
		public JClass Super { get; internal set; }
		public List<JClass> Interfaces { get; } = new List<JClass> ();
		/// <summary>Managed type whose (IntPtr, JniHandleOwnership) constructor wraps objects of this class.</summary>
		public Type Managed { get; internal set; }
		/// <summary>[JavaClass] type implementing this class on the Java side, if any.</summary>
		public Type Impl { get; internal set; }
		internal bool Phantom;
		internal readonly Dictionary<string, Delegate> Natives = new Dictionary<string, Delegate> ();
		internal readonly Dictionary<string, MethodBase> Methods = new Dictionary<string, MethodBase> ();
		internal readonly Dictionary<string, MemberInfo> Fields = new Dictionary<string, MemberInfo> ();
		internal JObject Object;

		public bool IsAssignableTo (JClass other)
		{
			if (other == this)
				return true;
			return (Super != null && Super.IsAssignableTo (other)) || Interfaces.Any (i => i.IsAssignableTo (other));
		}

		internal MethodBase FindMethod (string key)
		{
			for (var k = this; k != null; k = k.Super)
				if (k.Methods.TryGetValue (key, out var m))
					return m;
			return null;
		}

		internal bool Declares (string key)
		{
			return Natives.ContainsKey (key) || Methods.ContainsKey (key) || (Super != null && Super.Declares (key)) || Interfaces.Any (i => i.Declares (key));
		}
	}

	public sealed class JObject
	{
		internal JObject (IntPtr handle, JClass cls, object value)
		{
			Handle = handle;
			Class = cls;
			Value = value;
		}

		public IntPtr Handle { get; }
		public JClass Class { get; }
		/// <summary>What the Java side sees: the [JavaClass] instance, the plain stand-in peer, a string, array or list; or this object itself.</summary>
		public object Value { get; internal set; }
		internal readonly List<IJavaObject> Peers = new List<IJavaObject> ();
	}

	/// <summary>The VM. Java-side code calls other Java objects through <see cref="Call"/>, like invokevirtual.</summary>
	public static class Jvm
	{
		static readonly object _gate = new object ();
		static readonly Dictionary<IntPtr, JObject> _objects = new Dictionary<IntPtr, JObject> ();
		static readonly Dictionary<object, JObject> _byValue = new Dictionary<object, JObject> (ReferenceEqualityComparer.Instance);
		static readonly Dictionary<string, JClass> _classes = new Dictionary<string, JClass> ();
		static readonly Dictionary<Type, JClass> _byType = new Dictionary<Type, JClass> ();
		static readonly Dictionary<string, Type> _javaSide = new Dictionary<string, Type> ();
		static readonly Dictionary<string, Type> _bound = new Dictionary<string, Type> ();
		static readonly HashSet<Assembly> _scanned = new HashSet<Assembly> ();
		static readonly List<(JClass cls, string name, string sig, bool field)> _ids = new List<(JClass, string, string, bool)> ();
		/// <summary>
		/// Handles count up from here and are never reused, and only Reset drops objects; a JVM
		/// frees unreachable objects and releases deleted references.
		/// </summary>
		static long _next = 0x10000;

		/// <summary>Registers the [JavaClass] types and [Register]-bound types of an assembly (loaded assemblies are also scanned on demand).</summary>
		public static void Register (Assembly assembly)
		{
			lock (_gate) {
				if (!_scanned.Add (assembly))
					return;
				Type[] types;
				try { types = assembly.GetTypes (); } catch (ReflectionTypeLoadException e) { types = e.Types.Where (t => t != null).ToArray (); }
				foreach (var t in types) {
					if (t.GetCustomAttribute<JavaClassAttribute> (false) is JavaClassAttribute jc)
						_javaSide [jc.Name] = t;
					else if (t.GetCustomAttribute<RegisterAttribute> (false) is RegisterAttribute r && !_bound.ContainsKey (r.Name))
						_bound [r.Name] = t;
				}
			}
		}

		static void ScanLoaded ()
		{
			foreach (var a in AppDomain.CurrentDomain.GetAssemblies ())
				if (!a.IsDynamic && !a.FullName.StartsWith ("System") && !a.FullName.StartsWith ("Microsoft") && !a.FullName.StartsWith ("netstandard"))
					Register (a);
		}

		/// <summary>Forgets every object but the classes (between tests); class handles and method ids cached by code stay valid.</summary>
		public static void Reset ()
		{
			lock (_gate) {
				foreach (var o in _objects.Values.Where (o => !(o.Value is JClass)).ToList ()) {
					_objects.Remove (o.Handle);
					if (o.Value != null)
						_byValue.Remove (o.Value);
				}
			}
		}

		/// <summary>Virtual call of a Java method on a Java value (as seen by the Java side); arguments and result are Java values.</summary>
		public static object Call (object target, string name, string signature, params object[] args)
		{
			var o = ObjectOf (target) ?? throw new NullReferenceException ("Java call " + name + " on null");
			return Invoke (o, o.Class, name + signature, args);
		}

		/// <summary>The JObject behind a Java value or a managed peer.</summary>
		public static JObject ObjectOf (object value)
		{
			var h = HandleOf (value);
			return h == IntPtr.Zero ? null : Get (h);
		}

		/// <summary>The managed peer of a Java value, of the wanted type (activated through its (IntPtr, JniHandleOwnership) constructor if needed).</summary>
		public static T PeerOf<T> (object value) where T : class
		{
			return (T) GetPeer (HandleOf (value), typeof (T));
		}

		internal static JObject Get (IntPtr handle)
		{
			lock (_gate)
				return _objects.TryGetValue (handle, out var o) ? o : throw new InvalidOperationException ("No Java object with handle 0x" + handle.ToString ("x"));
		}

		internal static IntPtr NewObject (JClass cls, object value)
		{
			lock (_gate) {
				var o = new JObject ((IntPtr) (++_next), cls, value);
				_objects [o.Handle] = o;
				if (value != null && !(value is string) && !value.GetType ().IsValueType)
					_byValue [value] = o;
				return o.Handle;
			}
		}

		internal static void AddPeer (IntPtr handle, IJavaObject peer)
		{
			lock (_gate) {
				var o = Get (handle);
				if (!o.Peers.Contains (peer))
					o.Peers.Add (peer);
				if (o.Value == null) {
					o.Value = o.Class.Phantom ? peer : o;
					_byValue [o.Value] = o;
				}
			}
		}

		/// <summary>The wrapper is no longer the Java object's peer: a later callback activates a new one, as on a device.</summary>
		internal static void RemovePeer (IntPtr handle, IJavaObject peer)
		{
			lock (_gate)
				if (_objects.TryGetValue (handle, out var o))
					o.Peers.Remove (peer);
		}

		internal static object GetPeer (IntPtr handle, Type want)
		{
			if (handle == IntPtr.Zero)
				return null;
			var o = Get (handle);
			lock (_gate)
				foreach (var p in o.Peers)
					if (want.IsInstanceOfType (p))
						return p;
			if (want.IsInstanceOfType (o.Value))
				return o.Value;
			Type t = null;
			for (var k = o.Class; k != null && t == null; k = k.Super)
				if (k.Managed != null && !k.Managed.IsInterface && want.IsAssignableFrom (k.Managed))
					t = k.Managed;
			if (t == null && want.IsInterface && want.GetCustomAttribute<RegisterAttribute> (false)?.Connector is string invoker && invoker.Length > 0)
				t = FindType (invoker, want.Assembly);
			t ??= want;
			if (t.IsAbstract || t.IsInterface)
				throw new InvalidCastException ("No managed type for Java class " + o.Class.Name + " as " + want.FullName);
			return Activator.CreateInstance (t, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object [] { handle, JniHandleOwnership.DoNotTransfer }, null);
		}

		internal static IntPtr HandleOf (object value)
		{
			switch (value) {
			case null:
				return IntPtr.Zero;
			case JObject jo:
				return jo.Handle;
			case IJavaObject p:
				return p.Handle;
			case string s:
				return NewObject (FindClass ("java/lang/String"), s);
			}
			lock (_gate)
				if (_byValue.TryGetValue (value, out var o))
					return o.Handle;
			return NewObject (ClassOfValue (value), value);
		}

		internal static object ValueOf (IntPtr handle)
		{
			return handle == IntPtr.Zero ? null : Get (handle).Value;
		}

		static JClass ClassOfValue (object value)
		{
			var t = value.GetType ();
			if (t.GetCustomAttribute<JavaClassAttribute> (false) is JavaClassAttribute jc)
				return FindClass (jc.Name);
			if (value is Array a)
				return FindClass ("[" + Descriptor (t.GetElementType ()));
			if (value is IList)
				return FindClass ("java/util/ArrayList");
			if (value is IEnumerable)
				return FindClass ("java/util/HashSet");
			if (value is JClass c)
				return FindClass ("java/lang/Class");
			return FindClass ("java/lang/Object");
		}

		static string Descriptor (Type t)
		{
			return t == typeof (char) ? "C" : t == typeof (int) ? "I" : t == typeof (bool) ? "Z" : t == typeof (byte) ? "B" : t == typeof (long) ? "J"
				: t == typeof (float) ? "F" : t == typeof (double) ? "D" : t == typeof (string) ? "Ljava/lang/String;" : "Ljava/lang/Object;";
		}

		internal static IntPtr ClassHandle (JClass c)
		{
			lock (_gate) {
				if (c.Object == null) {
					var h = NewObject (c.Name == "java/lang/Class" ? c : FindClass ("java/lang/Class"), c);
					c.Object = _objects [h];
				}
				return c.Object.Handle;
			}
		}

		internal static JClass ClassFromHandle (IntPtr handle)
		{
			return Get (handle).Value as JClass ?? throw new ArgumentException ("Not a Java class handle");
		}

		/// <summary>The Java class of a Java class name (a [JavaClass] type, a [Register]-bound managed type or a built-in).</summary>
		public static JClass FindClass (string name)
		{
			lock (_gate) {
				if (_classes.TryGetValue (name, out var c))
					return c;
				if (!_javaSide.ContainsKey (name) && !_bound.ContainsKey (name))
					ScanLoaded ();
				if (_javaSide.TryGetValue (name, out var impl)) {
					var jc = impl.GetCustomAttribute<JavaClassAttribute> (false);
					c = _classes [name] = new JClass (name) { Impl = impl };
					c.Super = jc.Super == null ? null : FindClass (jc.Super);
					foreach (var i in jc.Interfaces)
						c.Interfaces.Add (FindClass (i));
					foreach (var m in impl.GetMembers (BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (m.GetCustomAttribute<JavaMethodAttribute> () is JavaMethodAttribute jm)
							c.Methods [jm.Name + jm.Signature] = (MethodBase) m;
						if (m.GetCustomAttribute<JavaFieldAttribute> () is JavaFieldAttribute jf)
							c.Fields [jf.Name] = m;
					}
					if (_bound.TryGetValue (name, out var managed))
						c.Managed = managed;
					return c;
				}
				if (_bound.TryGetValue (name, out var bound))
					return ClassFor (bound);
				// An unknown name under java/ or an array name gets a phantom class with no
				// methods, where a JVM throws NoClassDefFoundError; this and the other errors
				// thrown here are plain Java.Lang.Throwable instances whose message carries the
				// JVM error name.
				if (!name.StartsWith ("[") && !name.StartsWith ("java/"))
					throw new Java.Lang.Throwable ("NoClassDefFoundError: " + name);
				c = _classes [name] = new JClass (name) { Phantom = true };
				if (name != "java/lang/Object")
					c.Super = FindClass ("java/lang/Object");
				if (name == "java/util/ArrayList" || name == "java/util/HashSet") {
					c.Interfaces.Add (FindClass ("java/util/Collection"));
					c.Interfaces.Add (FindClass (name == "java/util/ArrayList" ? "java/util/List" : "java/util/Set"));
				}
				return c;
			}
		}

		/// <summary>The Java class of a managed type: a phantom class for plain stand-ins, the Java-side class for bindings, an ACW for managed subclasses and implementers.</summary>
		public static JClass ClassFor (Type t)
		{
			lock (_gate) {
				if (_byType.TryGetValue (t, out var c))
					return c;
				var reg = t.GetCustomAttribute<RegisterAttribute> (false);
				bool plain = t.Assembly == typeof (Jvm).Assembly || t.IsInterface || reg?.DoNotGenerateAcw == true;
				if (plain) {
					var name = reg?.Name ?? t.Namespace?.ToLowerInvariant ().Replace ('.', '/') + "/" + t.FullName.Substring (t.FullName.LastIndexOf ('.') + 1).Replace ('+', '$');
					if (!_javaSide.ContainsKey (name))
						ScanLoaded ();
					if (!_classes.TryGetValue (name, out c) && !_javaSide.ContainsKey (name)) {
						c = _classes [name] = new JClass (name) { Phantom = true, Managed = t, Impl = t };
						if (t.BaseType != null && typeof (IJavaObject).IsAssignableFrom (t.BaseType))
							c.Super = ClassFor (t.BaseType);
						else if (!t.IsInterface && name != "java/lang/Object")
							c.Super = FindClass ("java/lang/Object");
						foreach (var m in t.GetMethods (BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
							if (m.GetCustomAttribute<RegisterAttribute> () is RegisterAttribute r && r.Signature != null) {
								if (t.IsInterface)
									c.Natives [r.Name + r.Signature] = null;
								else
									c.Methods [r.Name + r.Signature] = m;
							}
					} else {
						c ??= FindClass (name);
						c.Managed ??= t;
					}
					_byType [t] = c;
					foreach (var i in t.GetInterfaces ())
						if (i.GetCustomAttribute<RegisterAttribute> (false) != null && !c.Interfaces.Contains (ClassFor (i)))
							c.Interfaces.Add (ClassFor (i));
					return c;
				}
				c = _byType [t] = new JClass (reg?.Name ?? "acw/" + t.FullName.Replace ('.', '/')) { Managed = t };
				_classes [c.Name] = c;
				c.Super = ClassFor (t.BaseType);
				for (var k = t; k != null && k.Assembly != typeof (Jvm).Assembly && k.GetCustomAttribute<RegisterAttribute> (false)?.DoNotGenerateAcw != true; k = k.BaseType)
					foreach (var m in k.GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						var b = m.GetBaseDefinition ();
						if (b != m && b.GetCustomAttribute<RegisterAttribute> () is RegisterAttribute r && !string.IsNullOrEmpty (r.Connector))
							c.Natives.TryAdd (r.Name + r.Signature, Connector (b.DeclaringType, r.Connector));
					}
				foreach (var i in t.GetInterfaces ()) {
					if (i.GetCustomAttribute<RegisterAttribute> (false) == null)
						continue;
					c.Interfaces.Add (ClassFor (i));
					foreach (var m in i.GetMethods ())
						if (m.GetCustomAttribute<RegisterAttribute> () is RegisterAttribute r && !string.IsNullOrEmpty (r.Connector))
							c.Natives [r.Name + r.Signature] = Connector (i, r.Connector);
					foreach (var p in i.GetProperties ())
						if (p.GetCustomAttribute<RegisterAttribute> () is RegisterAttribute r && !string.IsNullOrEmpty (r.Connector))
							c.Natives [r.Name + r.Signature] = Connector (i, r.Connector);
				}
				return c;
			}
		}

		static Type FindType (string name, Assembly preferred)
		{
			var p = name.Split (',') [0].Trim ().Replace ('/', '+');
			return preferred.GetType (p) ?? Type.GetType (name.Replace ('/', '+'))
				?? AppDomain.CurrentDomain.GetAssemblies ().Select (a => a.GetType (p)).FirstOrDefault (x => x != null)
				?? throw new TypeLoadException (name);
		}

		static Delegate Connector (Type declaring, string connector)
		{
			var p = connector.Split (':', 2);
			var type = p.Length == 1 ? declaring : FindType (p [1], declaring.Assembly);
			var m = type.GetMethod (p [0], BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) ?? throw new MissingMethodException (type.FullName, p [0]);
			return (Delegate) m.Invoke (null, null);
		}

		internal static IntPtr MethodId (JClass c, string name, string sig, bool field)
		{
			// A constructor id is granted for any class with no implementation type, for a phantom
			// class or for the signature ()V even if nothing declares it, where a JVM's
			// GetMethodID throws NoSuchMethodError; Construct then runs no constructor at all.
			bool found = !field && name == "<init>" ? sig == "()V" || c.FindMethod (name + sig) != null || c.Impl == null || c.Phantom : !field && c.Declares (name + sig);
			for (var k = c; field && !found && k != null; k = k.Super)
				found = k.Fields.ContainsKey (name);
			if (!found)
				throw new Java.Lang.Throwable ((field ? "NoSuchFieldError: " : "NoSuchMethodError: ") + c.Name + "." + name + sig);
			lock (_gate) {
				_ids.Add ((c, name, sig, field));
				return (IntPtr) _ids.Count;
			}
		}

		internal static (JClass cls, string name, string sig, bool field) Id (IntPtr id)
		{
			lock (_gate)
				return _ids [(int) id - 1];
		}

		internal static List<char> ParamTypes (string sig)
		{
			var kinds = new List<char> ();
			for (int i = 1; sig [i] != ')'; i++) {
				char k = sig [i];
				while (sig [i] == '[') {
					k = '[';
					i++;
				}
				if (sig [i] == 'L')
					i = sig.IndexOf (';', i);
				kinds.Add (k == '[' || k == 'L' ? 'L' : k);
			}
			return kinds;
		}

		internal static unsafe object [] Args (string sig, JValue* args)
		{
			var kinds = ParamTypes (sig);
			var r = new object [kinds.Count];
			for (int i = 0; i < r.Length; i++) {
				var v = args [i];
				r [i] = kinds [i] switch {
					'Z' => v.z != 0, 'B' => v.b, 'C' => v.c, 'S' => v.s, 'I' => v.i, 'J' => v.j, 'F' => v.f, 'D' => v.d,
					_ => ValueOf (v.l),
				};
			}
			return r;
		}

		internal static object Invoke (JObject target, JClass start, string key, object [] args)
		{
			for (var k = start; k != null; k = k.Super) {
				if (k.Natives.TryGetValue (key, out var d) && d != null)
					return CallNative (d, target, key, args);
				if (k.Methods.TryGetValue (key, out var m))
					return CallMethod (m, target.Value, args);
			}
			throw new Java.Lang.Throwable ("AbstractMethodError: " + target.Class.Name + "." + key);
		}

		static object CallNative (Delegate d, JObject target, string key, object [] args)
		{
			var ps = d.Method.GetParameters ();
			var call = new object [args.Length + 2];
			// The JNIEnv pointer argument is always zero here; a JVM passes a valid JNIEnv* to
			// every native method.
			call [0] = IntPtr.Zero;
			call [1] = target.Handle;
			for (int i = 0; i < args.Length; i++) {
				var pt = ps [ps.Length - args.Length + i].ParameterType;
				call [i + 2] = pt == typeof (IntPtr) ? HandleOf (args [i]) : Convert.ChangeType (args [i], pt);
			}
			try {
				var r = d.DynamicInvoke (call);
				return r is IntPtr h && key [key.IndexOf (')') + 1] is 'L' or '[' ? ValueOf (h) : r;
			} catch (TargetInvocationException e) when (e.InnerException != null) {
				ExceptionDispatchInfoThrow (e.InnerException);
				throw;
			}
		}

		static object CallMethod (MethodBase m, object self, object [] args)
		{
			var ps = m.GetParameters ();
			var call = new object [ps.Length];
			for (int i = 0; i < ps.Length; i++)
				call [i] = ToClr (args [i], ps [i].ParameterType);
			try {
				return FromClr (m.Invoke (m.IsStatic ? null : self, call));
			} catch (TargetInvocationException e) when (e.InnerException != null) {
				ExceptionDispatchInfoThrow (e.InnerException);
				throw;
			}
		}

		static void ExceptionDispatchInfoThrow (Exception e)
		{
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (e).Throw ();
		}

		internal static object ToClr (object v, Type t)
		{
			if (v == null)
				return t.IsValueType ? Activator.CreateInstance (t) : null;
			if (t.IsInstanceOfType (v))
				return v;
			if (typeof (IJavaObject).IsAssignableFrom (t))
				return GetPeer (HandleOf (v), t);
			if (t.IsArray && v is Array a) {
				var r = Array.CreateInstance (t.GetElementType (), a.Length);
				for (int i = 0; i < a.Length; i++)
					r.SetValue (ToClr (a.GetValue (i), t.GetElementType ()), i);
				return r;
			}
			return Convert.ChangeType (v, t);
		}

		internal static object FromClr (object r)
		{
			return r is IJavaObject p && !(r is JObject) ? (p.Handle == IntPtr.Zero ? null : ValueOf (p.Handle)) : r;
		}

		internal static unsafe void Construct (IntPtr instance, JClass start, string sig, JValue* args)
		{
			var o = Get (instance);
			var ctor = start.FindMethod ("<init>" + sig);
			if (ctor != null)
				CallMethod (ctor, o.Value, Args (sig, args));
		}

		internal static IntPtr Allocate (JClass c)
		{
			Type impl = null;
			for (var k = c; k != null && impl == null; k = k.Super)
				if (!k.Phantom && k.Impl != null)
					impl = k.Impl;
			return NewObject (c, impl == null ? null : RuntimeHelpers.GetUninitializedObject (impl));
		}

		internal static object FieldValue (IntPtr obj, IntPtr fid, object set, bool write)
		{
			var (c, name, _, _) = Id (fid);
			var o = Get (obj);
			// Lookup goes by name alone, starting at the object's own class and ignoring the class
			// and signature recorded in the field id; a JVM field id names one field of the class
			// it was obtained from, so a field shadowed in a subclass resolves differently.
			for (var k = o.Class; k != null; k = k.Super)
				if (k.Fields.TryGetValue (name, out var m)) {
					if (m is FieldInfo f) {
						if (write)
							f.SetValue (o.Value, ToClr (set, f.FieldType));
						return f.GetValue (o.Value);
					}
					var p = (PropertyInfo) m;
					if (write)
						p.SetValue (o.Value, ToClr (set, p.PropertyType));
					return p.GetValue (o.Value);
				}
			throw new Java.Lang.Throwable ("NoSuchFieldError: " + name);
		}
	}
}
