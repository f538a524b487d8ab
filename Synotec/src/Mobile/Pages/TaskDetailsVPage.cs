/*
 * Builds the task details screen as a scrolling column on a white card. From top to bottom it
 * holds a heading with the task's icon, name and description, then a claim button, then accept and
 * reject buttons above a reject-reason box. Next come labels for completion time, time window and
 * extra info, and a list of activity rows. After those are a reassign link, a reassign panel with
 * a user picker, and a notes box followed by a complete button. The tree is built once in the
 * constructor, and each generated accessor finds a part by the nameof string used as its Name.
 * VTaskActivityRow defines the rows of the activity list.
 */
using Synotec.Mobile.UI;
using Synotec.Common.ServiceModel;
using Synotec.Common.ServiceModel.Apex;
using Synotec.Mobile;
using Synotec.Mobile.Binders;
using Synotec.Mobile.Web;
using ServiceStack;

namespace Synotec.Mobile.Pages
{
	public class TaskDetailsVPage : VPage
	{
		public TaskDetailsVPage()
		{
			this.Add(NewRoot);
		}

		/// <summary>
		/// The property is expression-bodied, so each read yields a fresh, unattached tree. Only
		/// the constructor's single read produces the tree the accessors later search.
		/// </summary>
		VScrollLayout NewRoot => new()
		{
			Flex =
			{
				Direction = FlexDirection.Column,
				Margin = VirtualUI.S.ScreenMargin,
				Grow = 1
			},
			Children =
			{
				new VLayout
				{
					// Children of this column appear top to bottom in declaration order, so moving
					// a block here moves it on screen.
					Flex = { Direction = FlexDirection.Column, },
					BgColor = "#FFFFFF",
					Children =
					{
						new VLayout {
		                    // The heading strip places the icon first with a right margin of 10. A
		                    // growing column follows, with the bold task name above a smaller
		                    // description.
		                    Flex = { Padding = FlexExtensions.All(10) },
		                    BgColor = VirtualUI.S.Color_QuestionTextBg,
		                    Children ={
								new VImage {
									Name = nameof(TaskIcon),
									Flex =
									{
										Margin = FlexExtensions.Right(10),
										AlignSelf = FlexAlign.Center
									},
									Size = VirtualUI.S.IconSize
								},
			                    new VLayout {
				                    Flex = {
					                    Direction = FlexDirection.Column,
					                    Grow = 1,
					                    AlignSelf = FlexAlign.Center
				                    },
				                    Children ={
					                    new VLabel {
						                    Name= nameof(TaskName),
						                    FontStyle = FontStyle.Bold,
					                    },
					                    new VLabel {
						                    Name = nameof(TaskDescription),
						                    FontSize = VirtualUI.S.FontSize_S
					                    },
				                    }
			                    },
		                    }
	                    },
						new VLayout {
							Name = nameof(ClaimHeader),
		                    Flex = {
			                    Direction = FlexDirection.Column,
			                    Padding = 5.All(),
			                    AlignItems = FlexAlign.Center,
		                    },
		                    Children = {
								new VButton {
									// The claim button sits inside its own named ClaimHeader
									// layout, which has an accessor separate from the button's.
									Name = nameof(Claim),
									Text = VirtualUI.T.ClaimTask,
									BgColor = VirtualUI.S.Color_GreenBtnBg,
									Size = Size.Large,
								},
		                    }
	                    },
						new VLayout
						{
							Name = nameof(AccepRejectHeader),
							Flex = {
								Direction = FlexDirection.Column,
								Margin = FlexExtensions.TopBottom(5)
							},
							Children =
							{
								new VLayout
								{
									// Accept and Reject each have a fixed width of 120 and are
									// spaced evenly in this layout. RejectReason follows below
									// them inside the same AccepRejectHeader column.
									Flex = {
										Justify = FlexAlign.SpaceEvenly,
									},
									Children =
									{
										new VButton {
											Name = nameof(Accept),
											BgColor = VirtualUI.S.Color_GreenBtnBg,
											Text = VirtualUI.T.Accept,
											Size = Size.Large,
											Flex = {Width = 120}
										},
										new VButton {
											Name = nameof(Reject),
											BgColor = VirtualUI.S.Color_RedBtnBg,
											Text = VirtualUI.T.Reject,
											Size = Size.Large,
											Flex = {Width = 120}
										},
									}
								},
								new VTextBox {
									Name = nameof(RejectReason),
									Placeholder = VirtualUI.T.RejectReasonHint,
									MinLines = 5,
									FontSize = VirtualUI.S.FontSize_M
							   }
							}
						},
						new VLayout {
		                    Flex = {
			                    Direction = FlexDirection.Column,
			                    Padding = 10.LeftRight(),
		                    },
		                    Children ={
								new VLabel {
									// The details block shows the completion time in bold (at most
									// two lines), the time window in blue italics, and extra info
									// with hyperlinks rendered. All three use FontSize_S with
									// margins of 5 top and bottom.
									Name = nameof(CompleteAt),
									Flex = { Margin = 5.TopBottom() },
									FontSize = VirtualUI.S.FontSize_S,
									FontStyle = FontStyle.Bold,
									MaxLines = 2,
								},
								new VLabel {
									Name = nameof(PerformWithin),
									Flex = { Margin = 5.TopBottom() },
									FontStyle = FontStyle.Italic,
									FontColor = "#0000FF",
									FontSize = VirtualUI.S.FontSize_S,
								},
								new VLabel {
									Name = nameof(AdditionalInfo),
									Flex = { Margin = 5.TopBottom() },
									FontSize = VirtualUI.S.FontSize_S,
									RenderHyperlinks = true,
								},
								new VLayout<VTaskActivityRow> {
									Name = nameof(Activities),
									Flex = {
										Direction = FlexDirection.Column,
										Margin = 15.TopBottom()
									},
								},
		                    }
	                    },
						new VButton
						{
							Name = nameof(ReassignLink),
							Flex = {
								AlignSelf = FlexAlign.Start
							},
							Size = Size.Medium,
							FontColor = VirtualUI.S.Color_Hyperlink
						},
						new VLayout
						{
							Name = nameof(ReassignHeader),
							BgColor = "#f5f5f5",
							Flex = { Direction = FlexDirection.Column, Padding = new FlexSpacing(10), Margin = FlexExtensions.TopBottom(10) },
							Children =
							{
								new VLayout
								{
									// No Direction is set here, so the label and picker follow the
									// layout's default. The label is fixed at 120 wide, and the
									// picker's Grow of 1 takes the space left over.
									Children =
									{
										new VLabel
										{
											Name = nameof(ReassignLabel),
											FontSize = VirtualUI.S.FontSize_M,
											FontStyle = FontStyle.Bold,
											Flex = {Width = 120},
										},
										new VPicker() { Name=nameof(ReassignUsers), Flex = {Grow = 1} }
									}
								},
								new VLayout
								{
									Flex = {
										Margin = FlexExtensions.Top(10),
										Justify = FlexAlign.SpaceBetween
									},
									Children =
									{
										new VButton { Name = nameof(ReassignCancel), BgColor =  VirtualUI.S.Color_RedBtnBg, Size = Size.Medium, Text = VirtualUI.T.Cancel },
										new VButton { Name = nameof(ReassignApply), BgColor = VirtualUI.S.Color_GreenBtnBg, Size = Size.Medium, Text = VirtualUI.T.ReassignTask }
									}
								}
							}
						},
		                new VLayout
		                {
			                Flex = { Padding = FlexExtensions.All(10) },
			                BgColor = VirtualUI.S.Color_QuestionTextBg,
			                Children =
			                {
				                new VLabel
				                {
					                // The notes heading strip uses the same Color_QuestionTextBg
					                // background and padding of 10 as the task heading at the top.
					                Name = nameof(NotesLabel),
					                FontStyle = FontStyle.Bold
				                },
			                }
		                },
		                new VTextBox
		                {
			                Name = nameof(Notes),
			                MinLines = 5,
			                FontSize = VirtualUI.S.FontSize_M,
			                Placeholder = VirtualUI.T.NotesHint,
		                },
						new VButton
						{
							Flex = { Padding = 5.All(), Margin = FlexExtensions.TopBottom(10), AlignItems = FlexAlign.Center, AlignSelf = FlexAlign.Center },
							Name = nameof(Complete),
							Text = VirtualUI.T.Complete,
							BgColor = VirtualUI.S.Color_GreenBtnBg,
							Size = Size.Large
						},
					}
				}
			}
		};

		#region Generated code

		/// <summary>
		/// Each generated accessor passes Find the nameof string the tree assigned as a Name, so
		/// renaming a property renames both and the lookup keeps working.
		/// </summary>
		public VImage TaskIcon => Find<VImage>(nameof(TaskIcon));
		public VLabel TaskName => Find<VLabel>(nameof(TaskName));
		public VLabel TaskDescription => Find<VLabel>(nameof(TaskDescription));
		public VLayout ClaimHeader => Find<VLayout>(nameof(ClaimHeader));
		public VButton Claim => Find<VButton>(nameof(Claim));
		public VButton Complete => Find<VButton>(nameof(Complete));
		public VLayout ReassignHeader => Find<VLayout>(nameof(ReassignHeader));
		public VButton ReassignLink => Find<VButton>(nameof(ReassignLink));
		public VLabel ReassignLabel => Find<VLabel>(nameof(ReassignLabel));
		public VPicker ReassignUsers => Find<VPicker>(nameof(ReassignUsers));
		public VButton ReassignCancel => Find<VButton>(nameof(ReassignCancel));
		public VButton ReassignApply => Find<VButton>(nameof(ReassignApply));
		/// <summary>
		/// The AccepRejectHeader spelling is used both as the layout's Name and here, so it must
		/// stay identical in both places.
		/// </summary>
		public VLayout AccepRejectHeader => Find<VLayout>(nameof(AccepRejectHeader));
		public VButton Accept => Find<VButton>(nameof(Accept));
		public VButton Reject => Find<VButton>(nameof(Reject));
		public VTextBox RejectReason => Find<VTextBox>(nameof(RejectReason));
		//Details
		public VLabel CompleteAt => Find<VLabel>(nameof(CompleteAt));
		public VLabel PerformWithin => Find<VLabel>(nameof(PerformWithin));
		public VLabel AdditionalInfo => Find<VLabel>(nameof(AdditionalInfo));
		/// <summary>
		/// Typed as VLayout&lt;VTaskActivityRow&gt;, so the activity list holds rows built by the
		/// class below. It is declared with no rows.
		/// </summary>
		public VLayout<VTaskActivityRow> Activities => Find<VLayout<VTaskActivityRow>>(nameof(Activities));
		//Notes
		public VLabel NotesLabel => Find<VLabel>(nameof(NotesLabel));
		public VTextBox Notes => Find<VTextBox>(nameof(Notes));
		#endregion
	}

	/// <summary>
	/// One activity entry, built inside a single inner layout with margins of 10 top and bottom. It
	/// holds an icon of size 32, a column with the details text above a lighter subtitle, and then
	/// a checkbox.
	/// </summary>
	public class VTaskActivityRow : VLayout
	{
		public VTaskActivityRow()
		{
			// The middle column's Grow of 1 lets it take the width that the icon and checkbox
			// leave free.
			this.Add(new VLayout {
				Flex = {
					Margin = 10.TopBottom(),
					Width = 1,
					AlignItems = FlexAlign.Center,
					Justify = FlexAlign.SpaceEvenly,
					AlignContent = FlexAlign.Center,
				},
				Children ={
					new VImage {
						Flex = { Margin = 10.Right() },
					    Name = nameof(Icon),
					    Size = 32,
					},
                    new VLayout {
                        Flex = { Direction = FlexDirection.Column, Margin = 5.LeftRight(), Grow = 1 },
                        Children ={
                            new VLabel {
                                Name = nameof(Details),
                                FontSize = VirtualUI.S.FontSize_S
                            },
                            new VLabel {
                                Name = nameof(Subtitle),
                                FontColor = VirtualUI.S.Color_TextLight,
                                FontSize = VirtualUI.S.FontSize_S
                            }
                        }
                    },
                    new VCheckBox {
                        Name = nameof(CheckBox)
                    },
				}});
		}

		#region Generated code

		/// <summary>
		/// The row accessors follow the same rule as the page's: each Find string equals the Name
		/// given in the constructor.
		/// </summary>
		public VImage Icon => Find<VImage>(nameof(Icon));
		public VLabel Details => Find<VLabel>(nameof(Details));
		public VLabel Subtitle => Find<VLabel>(nameof(Subtitle));
		public VCheckBox CheckBox => Find<VCheckBox>(nameof(CheckBox));

		#endregion
	}
}
