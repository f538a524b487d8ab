// Stand-in for Android (Mono.Android): the Android.Text.Method surface the app calls, running headless.
using System;
using System.Linq;

namespace Android.Text.Method
{
	public abstract class BaseKeyListener : Android.Text.Method.MetaKeyKeyListener, Android.Text.Method.IKeyListener
	{
		protected BaseKeyListener () { }
		protected BaseKeyListener (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		public abstract Android.Text.InputTypes InputType { get; }
	}

	/// <summary>
	/// Only the character set filters input here; Android's DigitsKeyListener also rejects a sign
	/// that is not first and a second decimal point.
	/// </summary>
	public class DigitsKeyListener : Android.Text.Method.NumberKeyListener
	{
		readonly char[] _accepted;
		readonly Android.Text.InputTypes _type;

		public DigitsKeyListener (bool sign, bool @decimal)
		{
			_accepted = "0123456789".Concat (sign ? "-+" : "").Concat (@decimal ? "." : "").ToArray ();
			_type = InputTypes.ClassNumber | (sign ? InputTypes.NumberFlagSigned : 0) | (@decimal ? InputTypes.NumberFlagDecimal : 0);
		}

		protected override char[] GetAcceptedChars () => _accepted;
		public override InputTypes InputType => _type;
	}

	public abstract class MetaKeyKeyListener : Java.Lang.Object
	{
		protected MetaKeyKeyListener () { }
		protected MetaKeyKeyListener (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
	}

	/// <summary>As an input filter it drops the characters that are not accepted.</summary>
	public abstract class NumberKeyListener : Android.Text.Method.BaseKeyListener, Android.Text.IInputFilter
	{
		protected NumberKeyListener (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) { }
		public NumberKeyListener () { }
		protected abstract char[] GetAcceptedChars ();

		public virtual Java.Lang.ICharSequence? FilterFormatted (Java.Lang.ICharSequence? source, int start, int end, Android.Text.ISpanned? dest, int dstart, int dend)
		{
			var accepted = GetAcceptedChars ();
			var text = source.ToString ().Substring (start, end - start);
			var kept = new string (text.Where (c => accepted.Contains (c)).ToArray ());
			return kept.Length == text.Length ? null : new Java.Lang.String (kept);
		}
	}

	public class TextKeyListener : Android.Text.Method.BaseKeyListener
	{
		/// <summary>
		/// The autotext argument is dropped, so InputType never carries Android's auto-correct
		/// flag.
		/// </summary>
		public TextKeyListener (Android.Text.Method.TextKeyListener.Capitalize? cap, bool autotext)
		{
			Cap = cap;
		}

		internal Capitalize Cap { get; }
		public override InputTypes InputType => InputTypes.ClassText | (Cap == Capitalize.Sentences ? InputTypes.TextFlagCapSentences : 0);

		public sealed class Capitalize : Java.Lang.Enum
		{
			Capitalize (string name) : base (name) { }
			public static Android.Text.Method.TextKeyListener.Capitalize Sentences { get; } = new Capitalize ("SENTENCES");
		}
	}

	public interface IKeyListener : Android.Runtime.IJavaObject
	{
	}
}
