// Stand-in for Android (Mono.Android): the Java.Lang surface the app calls, running headless.
using System;
using System.Collections.Generic;

namespace Java.Lang
{
	public sealed class Boolean : Java.Lang.Object
	{
		readonly bool _value;

		Boolean (bool value)
		{
			_value = value;
		}

		public static Java.Lang.Boolean? False { get; } = new Boolean (false);
		public static Java.Lang.Boolean? True { get; } = new Boolean (true);

		internal bool Value => _value;

		public override bool Equals (Java.Lang.Object? obj) => obj is Boolean b && b._value == _value;
		public override int GetHashCode () => _value.GetHashCode ();
		public override string ToString () => _value ? "true" : "false";
	}

	public sealed class Class : Java.Lang.Object
	{
		Class (Type type) : base (Android.Headless.Jvm.ClassHandle (Android.Headless.Jvm.ClassFor (type)), Android.Runtime.JniHandleOwnership.DoNotTransfer)
		{
			Type = type;
		}

		internal Type Type { get; }

		static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, Class> _classes = new System.Collections.Concurrent.ConcurrentDictionary<Type, Class> ();

		public static Java.Lang.Class FromType (Type type) => _classes.GetOrAdd (type, t => new Class (t));

		public override bool Equals (Java.Lang.Object? obj) => obj is Class c && c.Type == Type;
		public override int GetHashCode () => Type.GetHashCode ();
		/// <summary>
		/// Gives the .NET type's full name, while Java's Class.toString gives the Java class name,
		/// such as class java.lang.String.
		/// </summary>
		public override string ToString () => "class " + Type.FullName;
	}

	public class Exception : Java.Lang.Throwable
	{
		public Exception () { }
		public Exception (string message) : base (message) { }
	}

	public interface IIterable : Android.Runtime.IJavaObject
	{
		Java.Util.IIterator Iterator ();
	}

	public interface ICharSequence : Android.Runtime.IJavaObject, System.Collections.Generic.IEnumerable<char>
	{
		Java.Lang.ICharSequence SubSequenceFormatted (int start, int end);
		string ToString ();
	}

	public sealed class Integer : Java.Lang.Number
	{
		readonly int _value;

		public Integer (int value)
		{
			_value = value;
		}

		public override int IntValue () => _value;
		public override bool Equals (Java.Lang.Object? obj) => obj is Integer i && i._value == _value;
		public override int GetHashCode () => _value;
		public override string ToString () => _value.ToString (System.Globalization.CultureInfo.InvariantCulture);
	}

	public abstract class Number : Java.Lang.Object
	{
		public abstract int IntValue ();
	}

	public sealed class String : Java.Lang.Object, Java.Lang.ICharSequence, System.Collections.Generic.IEnumerable<char>
	{
		readonly string _value;

		public String (string toCopy)
		{
			_value = toCopy ?? throw new ArgumentNullException (nameof (toCopy));
		}

		public Java.Lang.ICharSequence SubSequenceFormatted (int start, int end) => new String (_value.Substring (start, end - start));
		public IEnumerator<char> GetEnumerator () => _value.GetEnumerator ();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator () => GetEnumerator ();
		public override bool Equals (Java.Lang.Object? obj) => obj is String s && s._value == _value;
		public override int GetHashCode () => _value.GetHashCode ();
		public override string ToString () => _value;
	}

	public class IllegalStateException : Java.Lang.Exception
	{
		public IllegalStateException (string message) : base (message) { }
	}

	public class NullPointerException : Java.Lang.Exception
	{
		public NullPointerException (string message) : base (message) { }
	}

	public class Throwable : Java.Interop.JavaException
	{
		public Throwable () { }
		public Throwable (string message) : base (message) { }
	}

	public class Enum : Java.Lang.Object
	{
		readonly string _name;

		internal Enum (string name)
		{
			_name = name;
		}

		public override string ToString () => _name;
	}
}
