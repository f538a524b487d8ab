/*
 * Builds an icon board page as a single column. At the top is a scrollable, wrapping area of badge
 * buttons. Below it is a bordered task banner with a flag icon, a bold title and a smaller details
 * line. At the bottom is a 40-high tray of badge buttons. The tree is built once in the
 * constructor, and the accessors at the end find its named parts by the strings used as their
 * Names.
 */
using Synotec.Common.ServiceModel.Screens;
using Synotec.Mobile.Pages;
using IdentityModel.Client;
using ServiceStack;
using Android.Views;
using Android.App;
using Android.Webkit;
using Android.Runtime;
using Android.OS;
using Android.Content;
using SkiaSharp;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Pages
{
	public class IconBoardVPage : VPage
	{
		public IconBoardVPage()
		{
			this.Add(NewRoot);
		}

		#region Generated code

		/// <summary>
		/// The property is expression-bodied, so every read builds a brand-new tree. Only the
		/// constructor should read it; any other read returns views that were never added to the
		/// page.
		/// </summary>
		VLayout NewRoot => new VLayout
		{
			Flex =
			{
				Direction = FlexDirection.Column,
				AlignItems = FlexAlign.Center,
				Grow = 1,
				PreemptLayout = FlexPreempt.ChildrenRecurse
			},
			Children =
			{
				new VScrollLayout
				{
					Flex = { Direction = FlexDirection.Column, Grow = 1 },
					Children =
					{
						new VLayout
						{
							Flex = { Direction = FlexDirection.Column, MinHeight = 1,
								Margin = FlexExtensions.TopBottom(20),
								Justify = FlexAlign.Center, AlignItems = FlexAlign.Center
							},
							Children =
							{
								new VLayout<VBadgeButton> {
									// Declared with no children. Its items are typed as badge
									// buttons, and Wrap with SpaceEvenly lets them flow onto
									// further lines with even spacing.
									Name = nameof(Icons),
									Flex = {
										MinHeight = 1,
										Wrap = FlexWrap.Wrap,
										AlignItems = FlexAlign.Start,
										Justify = FlexAlign.SpaceEvenly,
										AlignContent = FlexAlign.SpaceEvenly
									}
								},
							}
						},
					}
				},
				new VLayout
				{
					Name = nameof(TasksLayout),
					BgColor = "#EEEEEE",
					BorderColor = "#A9A9A9",
					BorderWidth = 1,
					CornerRadius = VirtualUI.S.CornersAll,
					Flex = {
						Margin = 10.AllButBottom(15),
						Padding = 8.LeftRight(),
						Height = 50, Width = 0,
						AlignSelf = FlexAlign.Center,
						AlignItems = FlexAlign.Center
					},
					Children =
					{
						new VImage
						{
							// Child names are the banner's name plus a suffix. The three accessors
							// below rebuild the same strings, so a suffix changed here but not
							// there breaks the lookup.
							Name = $"{nameof(TasksLayout)}_Icon",
							Icon = SystemIcon.Flag.ToString(),
							Size = 32
						},
						new VLayout
						{
							Flex = { Direction = FlexDirection.Column, Margin = FlexExtensions.Left(4),
								Grow = 1, Justify = FlexAlign.Center
							},
							Children =
							{
								new VLabel
								{
									// The title uses FontSize_S and the details label two less: if
									// FontSize_S were 14, details would be 12.
									Name = $"{nameof(TasksLayout)}_Title",
									FontStyle = FontStyle.Bold,
									FontSize = VirtualUI.S.FontSize_S
								},
								new VLabel
								{
									Name = $"{nameof(TasksLayout)}_Details",
									FontStyle = FontStyle.Bold,
									FontSize = VirtualUI.S.FontSize_S - 2,
									Flex = { Margin = FlexExtensions.Top(2) }
								},
							}
						},
					}
				},
				new VLayout<VBadgeButton> {
					Name = nameof(TrayIcons),
					Flex = {
						Justify = FlexAlign.Center,
			            AlignItems = FlexAlign.Center,
		                Margin = 10.AllButBottom(15),
						Height = 40
					}
				},
			}
		};
		public VLayout<VBadgeButton> TrayIcons => Find<VLayout<VBadgeButton>>(nameof(TrayIcons));
		public VLayout<VBadgeButton> Icons => Find<VLayout<VBadgeButton>>(nameof(Icons));
		public VLayout TasksLayout => Find<VLayout>(nameof(TasksLayout));
		public VImage TasksLayout_Icon => Find<VImage>($"{nameof(TasksLayout)}_Icon");
		public VLabel TasksLayout_Title => Find<VLabel>($"{nameof(TasksLayout)}_Title");
		public VLabel TasksLayout_Details => Find<VLabel>($"{nameof(TasksLayout)}_Details");
		#endregion
	}
}
