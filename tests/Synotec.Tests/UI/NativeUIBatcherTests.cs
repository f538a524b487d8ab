/*
 * Checks how a page's batcher brings changes made off the UI thread to Android views in the
 * headless runtime. While it is paused nothing reaches the TextView, and after Resume the changes
 * land together. Added children get native views, and a page taking the batcher drops the old
 * page's pending updates.
 */
using Android.Headless;
using Android.Widget;
using Synotec.Droid.Abstraction;
using Synotec.Droid.Utils;
using Synotec.Mobile.Pages;
using Synotec.Mobile.UI;
using Synotec.Tests.Core;
using Xunit;

namespace Synotec.Tests.UI
{
	[Collection("StartedApp")]
	public class NativeUIBatcherTests
	{
		readonly HistoryVPage _page;
		readonly VLabel _label;
		readonly TextView _view;

		public NativeUIBatcherTests(StartedApp app)
		{
			// xUnit builds a new instance for each test, so each test gets a fresh page, laid out
			// at 400 × 600 on the UI thread.
			app.Start();
			(_page, _label) = HeadlessAndroid.Run(() =>
			{
				var page = new HistoryVPage { Context = new ContextDroid(app.Activity) };
				var label = new VLabel { Text = "before", Flex = { Width = 100, Height = 20 } };
				page.Add(label);
				page.SetBatcher();
				page.Flex.SetBounds(400, 600);
				page.ToNative();
				page.CalcLayout();
				page.ApplyLayout();
				return (page, label);
			});
			_view = (TextView)_label.NativeView;
		}

		string Shown() => HeadlessAndroid.Run(() => _view.Text);

		int ShownWidth() => HeadlessAndroid.Run(() => _view.LayoutParameters.Width);

		[Fact]
		public void UpdatesMadeOffTheUiThreadAreAppliedTogetherOnIt()
		{
			Assert.Equal(("before", (int)DroidUtils.Dps(100f)), (Shown(), ShownWidth()));
			_page.Batcher.Pause();
			_label.Text = "after";
			_label.Flex.Width = 150;
			// WaitForIdle lets the UI thread drain, yet while the batcher is paused the old text
			// and width remain.
			HeadlessAndroid.WaitForIdle();
			Assert.Equal(("before", (int)DroidUtils.Dps(100f)), (Shown(), ShownWidth()));
			_page.Batcher.Resume();
			HeadlessAndroid.WaitForIdle();
			Assert.Equal(("after", (int)DroidUtils.Dps(150f)), (Shown(), ShownWidth()));
			Assert.Equal(150, _label.Flex.Frame[UIRect.Width]);

			// On the UI thread the change shows at once, without the batcher.
			Assert.Equal("on the UI thread", HeadlessAndroid.Run(() =>
			{
				_label.Text = "on the UI thread";
				return _view.Text;
			}));
		}

		[Fact]
		public void ChildrenAddedOffTheUiThreadGetTheirNativeViewsOnIt()
		{
			var added = new VLabel { Text = "added", Flex = { Width = 80, Height = 20 } };
			_page.Add(added);
			_page.UpdateUI();
			HeadlessAndroid.WaitForIdle();
			Assert.Equal("added", HeadlessAndroid.Run(() => ((TextView)added.NativeView).Text));
			Assert.Same(_page.NativeView, HeadlessAndroid.Run(() => added.NativeView.Parent));
			Assert.Equal((int)DroidUtils.Dps(80f), HeadlessAndroid.Run(() => added.NativeView.LayoutParameters.Width));
		}

		[Fact]
		public void UpdatesPendingForAPageAreDroppedWhenAnotherPageTakesTheBatcher()
		{
			_page.Batcher.Pause();
			_label.Text = "late";
			// Another page takes the batcher while this one is paused, so the pending 'late' text
			// is discarded.
			HeadlessAndroid.Run(() => new HistoryVPage().SetBatcher());
			_page.Batcher.Resume();
			HeadlessAndroid.WaitForIdle();
			Assert.Equal("before", Shown());
		}
	}
}
