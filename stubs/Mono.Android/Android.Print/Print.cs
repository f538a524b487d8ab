// Stand-in for Android (Mono.Android): the Android.Print surface the app calls, running headless.
using System;
using Android.Headless;

namespace Android.Print
{
	public sealed class PrintAttributes : Java.Lang.Object
	{
		PrintAttributes () { }

		public sealed class Builder : Java.Lang.Object
		{
			public Builder () { }
			public Android.Print.PrintAttributes Build () => new PrintAttributes ();
		}
	}

	public abstract class PrintDocumentAdapter : Java.Lang.Object
	{
	}

	public sealed class PrintJob : Java.Lang.Object
	{
		internal PrintJob (string name)
		{
			Name = name;
		}

		internal string Name { get; }
	}

	/// <summary>Print jobs go to the print log the device program reads (HeadlessAndroid.Printed).</summary>
	public sealed class PrintManager : Java.Lang.Object
	{
		internal PrintManager () { }

		public Android.Print.PrintJob Print (string printJobName, Android.Print.PrintDocumentAdapter documentAdapter, Android.Print.PrintAttributes? attributes)
		{
			HeadlessAndroid.Record (HeadlessAndroid.PrintJobs, printJobName);
			return new PrintJob (printJobName);
		}
	}
}
