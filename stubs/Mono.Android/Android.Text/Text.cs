// Stand-in for Android (Mono.Android): the Android.Text surface the app calls, running headless.
using System;
using System.Collections.Generic;

namespace Android.Text
{
	public interface IInputFilter : Android.Runtime.IJavaObject
	{
		Java.Lang.ICharSequence? FilterFormatted (Java.Lang.ICharSequence? source, int start, int end, Android.Text.ISpanned? dest, int dstart, int dend);
	}

	public interface ISpanned : Java.Lang.ICharSequence, System.Collections.Generic.IEnumerable<char>
	{
	}

	/// <summary>Keeps the result at most Max characters long.</summary>
	public class InputFilterLengthFilter : Java.Lang.Object, Android.Text.IInputFilter
	{
		public InputFilterLengthFilter (int max)
		{
			Max = max;
		}

		public virtual int Max { get; }

		public virtual Java.Lang.ICharSequence? FilterFormatted (Java.Lang.ICharSequence? source, int start, int end, Android.Text.ISpanned? dest, int dstart, int dend)
		{
			int keep = Max - (dest.ToString ().Length - (dend - dstart));
			if (keep >= end - start)
				return null;
			// Unlike Android's LengthFilter, the cut is not moved back off a high surrogate, so a
			// surrogate pair can be split at the limit.
			return keep <= 0 ? new Java.Lang.String ("") : source.SubSequenceFormatted (start, start + keep);
		}
	}

	[Flags]
	public enum InputTypes
	{
		ClassNumber = 2,
		ClassPhone = 3,
		ClassText = 1,
		MaskClass = 15,
		MaskVariation = 4080,
		NumberFlagDecimal = 8192,
		NumberFlagSigned = 4096,
		NumberVariationPassword = 16,
		TextFlagCapSentences = 16384,
		TextVariationPassword = 128,
		TextVariationEmailAddress = 32,
		TextVariationUri = 16,
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs (IEnumerable<char> text, int start, int before, int after)
		{
			Text = text;
			Start = start;
			BeforeCount = before;
			AfterCount = after;
		}

		public IEnumerable<char> Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}
}
