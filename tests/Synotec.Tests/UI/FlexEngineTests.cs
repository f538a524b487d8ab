/*
 * Pins down FlexEngine.Layout results. Each test builds VLayout trees with FlexSettings, lays out
 * a root and compares frames, rounded to two decimals, with values worked out by hand for margins,
 * alignment, justify, grow and shrink, wrapping, scrolling and self-sizing.
 */
using System;
using Synotec.Mobile.UI;
using Xunit;

namespace Synotec.Tests.UI
{
	public class FlexEngineTests
	{
		static VLayout Box(FlexSettings flex, params VVisualElement[] children)
		{
			var box = new VLayout { Flex = flex };
			box.Add(children);
			return box;
		}

		static VRootLayout Root(FlexSettings flex, params VVisualElement[] children)
		{
			var root = new VRootLayout { Flex = flex };
			root.Add(children);
			FlexEngine.Layout(root, false);
			return root;
		}

		static void AssertFrame(VVisualElement el, float x, float y, float w, float h)
		{
			var f = el.Flex.Frame;
			Assert.Equal((x, y, w, h), ((float)Math.Round(f[0], 2), (float)Math.Round(f[1], 2), (float)Math.Round(f[2], 2), (float)Math.Round(f[3], 2)));
		}

		[Fact]
		public void RowPlacesItemsInsidePaddingAfterMarginsAndAlignsThemOnTheCrossAxis()
		{
			// FlexSpacing's values run left, top, right, bottom. a sits at 10 + 5 = 15, b's top
			// margin 4 stretches it to 80 - 4 = 76, and its right margin puts c at 65 + 60 + 10 =
			// 135.
			var a = Box(new FlexSettings { Width = 50, Height = 20, Margin = new FlexSpacing(5, 0, 0, 0) });
			var gone = Box(new FlexSettings { Width = 500 });
			gone.Visibility = Visibility.Gone;
			var b = Box(new FlexSettings { Width = 60, Margin = new FlexSpacing(0, 4, 10, 0) });
			var c = Box(new FlexSettings { Width = 70, Height = 20, AlignSelf = FlexAlign.End });
			// Width 0.1 comes out as 28, a tenth of the 280 content width, and Center places it at
			// 10 + (80 - 20) / 2 = 40.
			var d = Box(new FlexSettings { Width = 0.1f, Height = 20, AlignSelf = FlexAlign.Center });
			var root = Root(new FlexSettings { Width = 300, Height = 100, Padding = new FlexSpacing(10) }, a, gone, b, c, d);
			AssertFrame(a, 15, 10, 50, 20);
			AssertFrame(b, 65, 14, 60, 76);
			AssertFrame(c, 135, 70, 70, 20);
			AssertFrame(d, 205, 40, 28, 20);
			AssertFrame(root, 0, 0, 300, 100);
		}

		/// <summary>
		/// The free space is 200 - 80 = 120. Center starts at 60, and SpaceEvenly makes three gaps
		/// of 40. With ColumnReverse, Start is the bottom, so the first item sits at 160 with the
		/// second above it.
		/// </summary>
		[Theory]
		[InlineData(FlexDirection.Column, FlexAlign.Center, 60, 100)]
		[InlineData(FlexDirection.Column, FlexAlign.SpaceBetween, 0, 160)]
		[InlineData(FlexDirection.Column, FlexAlign.SpaceEvenly, 40, 120)]
		[InlineData(FlexDirection.ColumnReverse, FlexAlign.Start, 160, 120)]
		[InlineData(FlexDirection.ColumnReverse, FlexAlign.End, 40, 0)]
		public void ColumnsJustifyAlongTheMainAxis(FlexDirection direction, FlexAlign justify, float y1, float y2)
		{
			var first = Box(new FlexSettings { Width = 50, Height = 40 });
			var second = Box(new FlexSettings { Width = 50, Height = 40 });
			Root(new FlexSettings { Direction = direction, Justify = justify, AlignItems = FlexAlign.Center, Width = 200, Height = 200 }, first, second);
			AssertFrame(first, 75, y1, 50, 40);
			AssertFrame(second, 75, y2, 50, 40);
		}

		/// <summary>
		/// Two items are 100 wide. At 300 the extra 100 grows them 1:2 to 133.33 and 166.67, or b
		/// stops at MaxWidth 120 and a takes 180. At 150 the 50 overflow shrinks them 1:3 to 87.5
		/// and 62.5, or b stops at MinWidth 80. Factors of 0 leave both at 100.
		/// </summary>
		[Theory]
		[InlineData(300, 1, 2, float.NaN, 133.33f, 166.67f)]
		[InlineData(300, 1, 2, 120, 180, 120)]
		[InlineData(150, 1, 3, float.NaN, 87.5f, 62.5f)]
		[InlineData(150, 1, 3, 80, 70, 80)]
		[InlineData(150, 0, 0, float.NaN, 100, 100)]
		public void ItemsGrowAndShrinkByTheirFactorsWithinTheirLimits(float width, float factorA, float factorB, float limitB, float wa, float wb)
		{
			bool grow = width > 200;
			var a = Box(new FlexSettings { Width = 100, Grow = grow ? factorA : 0, Shrink = grow ? 1 : factorA });
			var b = Box(new FlexSettings { Width = 100, Grow = grow ? factorB : 0, Shrink = grow ? 1 : factorB, MaxWidth = grow ? limitB : float.NaN, MinWidth = grow ? float.NaN : limitB });
			Root(new FlexSettings { Width = width, Height = 30 }, a, b);
			AssertFrame(a, 0, 0, wa, 30);
			AssertFrame(b, wa, 0, wb, 30);
		}

		[Fact]
		public void WrappedLinesStackAndSizeTheirContainer()
		{
			var items = new VVisualElement[3];
			for (int i = 0; i < 3; i++)
				items[i] = Box(new FlexSettings { Width = 80, Height = 30, Margin = new FlexSpacing(0, 0, 10, 0) });
			// The wrapped box is not stretched, so it takes its widest line, 5 + 2 × (80 + 10) + 5
			// = 190, and its height is two lines of 30 plus padding, 70.
			var wrapped = Box(new FlexSettings { Wrap = FlexWrap.Wrap, Padding = new FlexSpacing(5) }, items);
			var root = Root(new FlexSettings { Direction = FlexDirection.Column, AlignItems = FlexAlign.Start, Width = 200, Height = 400 }, wrapped);
			AssertFrame(wrapped, 0, 0, 190, 70);
			AssertFrame(items[0], 5, 5, 80, 30);
			AssertFrame(items[1], 95, 5, 80, 30);
			AssertFrame(items[2], 5, 35, 80, 30);

			// Layout is rerun by hand after the change. AlignContent Center splits the 90 - 60 =
			// 30 spare height and moves both lines down 15.
			wrapped.Flex.Height = 100;
			wrapped.Flex.AlignContent = FlexAlign.Center;
			FlexEngine.Layout(root, false);
			AssertFrame(items[1], 95, 20, 80, 30);
			AssertFrame(items[2], 5, 50, 80, 30);
		}

		[Fact]
		public void ScrollContainersKeepTheirContentAtFullLength()
		{
			var items = new VVisualElement[5];
			for (int i = 0; i < 5; i++)
				items[i] = Box(new FlexSettings { Height = 100 });
			var content = Box(new FlexSettings { Direction = FlexDirection.Column }, items);
			var scroll = new VScrollLayout { Flex = new FlexSettings { Direction = FlexDirection.Column, Grow = 1 } };
			scroll.Add(content);
			Root(new FlexSettings { Direction = FlexDirection.Column, Width = 200, Height = 300 }, scroll);
			AssertFrame(scroll, 0, 0, 200, 300);
			// The scroll fills the 300-high root through Grow, yet its content keeps five items of
			// 100, 500 high.
			AssertFrame(content, 0, 0, 200, 500);
			AssertFrame(items[4], 0, 400, 200, 100);
		}

		[Fact]
		public void SelfSizedItemsMeasureAgainstTheWidthTheyAreGiven()
		{
			// a text of len dp on one line, wrapping into lines of 10 dp
			Func<float, FlexEngine.SelfSizeDelegate> text = len => (ref float w, ref float h) =>
			{
				// Unset sides fall back to the text length and to 10 dp per line. stretched, given
				// 200, needs ceil(500 / 200) = 3 lines, which is 30, while capped at 100 needs 50.
				if (!FlexEngine.IsSet(w))
					w = len;
				if (!FlexEngine.IsSet(h))
					h = 10 * (float)Math.Ceiling(len / w);
			};
			var stretched = new VLayout { SelfSize = text(500) };
			var centred = new VLayout { SelfSize = text(100), Flex = new FlexSettings { AlignSelf = FlexAlign.Center } };
			var capped = new VLayout { SelfSize = text(500), Flex = new FlexSettings { MaxWidth = 100 } };
			var column = Box(new FlexSettings { Direction = FlexDirection.Column, Padding = new FlexSpacing(0, 5) }, stretched, centred, capped);
			Root(new FlexSettings { Direction = FlexDirection.Column, Width = 200, Height = 400, AlignItems = FlexAlign.Start }, column);
			AssertFrame(column, 0, 0, 200, 100);
			AssertFrame(stretched, 0, 5, 200, 30);
			AssertFrame(centred, 50, 35, 100, 10);
			AssertFrame(capped, 0, 45, 100, 50);
		}
	}
}
