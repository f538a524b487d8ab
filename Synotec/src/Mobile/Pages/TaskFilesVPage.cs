/*
 * Builds a files page as a centered column. It holds a white list view that grows to fill the
 * space, followed by a white empty-list indicator. Both are created once in the constructor and
 * fetched through accessors by the nameof strings set as their Names.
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
	public class TaskFilesVPage : VPage
	{
		public TaskFilesVPage()
		{
			this.Add(NewRoot);
		}

		VLayout NewRoot => new()
		{
			Flex =
			{
				Direction = FlexDirection.Column,
				AlignItems = FlexAlign.Center,
				Margin = VirtualUI.S.ScreenMargin,
				Grow = 1
			},
			Children =
			{
				new VListView
				{
					Name = nameof(ItemsList),
					BgColor = "#FFFFFF",
					Flex = { Grow = 1 }
				},
				new VListViewEmptyIndicator
				{
					Name = nameof(EmptyList),
					BgColor = "#FFFFFF",
				}
			}
		};

		#region Generated code

		public VListView ItemsList => Find<VListView>(nameof(ItemsList));
		public VListViewEmptyIndicator EmptyList => Find<VListViewEmptyIndicator>(nameof(EmptyList));

		#endregion
	}
}
