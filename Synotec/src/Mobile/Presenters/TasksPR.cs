/*
 * Shows the user's tasks as a filterable list. A search box and a claimed-status picker both
 * schedule FilterTasks through a background scheduler, which rebuilds Model from Task.GetTasks,
 * reloads the list and refreshes the nav bar. The filter values live in SearchText and
 * SelectedStatusIndex, and FilterTasks re-reads them from the page controls on every run. OnResume
 * also runs the filter directly, so the list is rebuilt whenever the page comes back into view.
 * Tapping a row re-reads the task from storage before opening its detail page.
 */
using System.Collections.Generic;
using System.Linq;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.Models;
using Synotec.Mobile.Pages;
using Synotec.Mobile.Services;
using Synotec.Mobile.UI;

namespace Synotec.Mobile.Presenters
{
    public class TasksPR : PagePresenterBase<List<Task>, TasksVPage>
    {
		/// <summary>
		/// Delay in milliseconds passed to the scheduler after each search-text change or status
		/// selection.
		/// </summary>
		public const int FILTER_DELAY_MS = 500;

		/// <summary>
		/// Created in InitialisePage and disposed in Dispose; both input handlers share it.
		/// </summary>
		private BackgroundScheduler _filterScheduler;

		public TasksPR()
        {
            Title = T.Tasks;
		}

        protected override void InitialiseModel(object[] parameters)
        {
		}

        public int SelectedStatusIndex { get; set; }
        public string SelectedStatus { get; set; }

		public string SearchText { get; set; }

        protected override void InitialisePage()
        {
            base.InitialisePage();

            _filterScheduler = BgWorker.GetScheduler(FilterTasks);

            Page.Search.Set(
                SearchText,
                null,
                null,
                null,
                text => 
                {
                    SearchText = text;
                    _filterScheduler.Schedule(FILTER_DELAY_MS);
                });

			Page.ClaimedStatusSelector.Set(
                selectedIndex: SelectedStatusIndex,
                itemsFn: v => GetChoices(),
                selectionChanged: (idx, sel) => 
                {
				    // The index and selection arguments are not used here; FilterTasks reads the
				    // picker's SelectedIndex itself.
				    _filterScheduler.Schedule(FILTER_DELAY_MS);
                });


			Page.TaskList.Set(
				GetTaskListItem,
				TaskItemTapped,
				v => Model.HasValues());

            Page.EmptyList.Set(
                null,
                null,
                null,
                null, null,
                v => Model != null && Model.Count == 0,
                null);

            Page.EmptyList.Title.Text = T.TasksNotFound;
            Page.EmptyList.Icon.Icon = SystemIcon.Documents.ToString();
        }

        public void FilterTasks()
        {
            SearchText = Page.Search.Text ?? string.Empty;
            SelectedStatusIndex = Page.ClaimedStatusSelector.SelectedIndex;

            var choices = GetChoices();
			// Index 0 maps to an empty string, which fails HasValue below and so disables the
			// status filter. An index outside 0 to 4 makes this lookup throw.
			SelectedStatus = choices[SelectedStatusIndex].Text;

			Model = new List<Task>();

			var tasks = Task.GetTasks(true);
			if (tasks != null && tasks.Count > 0)
			{
				foreach (var t in tasks)
				{
					if (SelectedStatus.HasValue() &&
						!t.ClaimedStatus.Equals(SelectedStatus))
						continue;

					// The search is a case-insensitive substring match on the task's full ToString
					// text, so any line shown in the list row can match.
					if (SearchText.HasValue() &&
						!t.ToString().ToLower().Contains(SearchText.ToLower()))
						continue;

					// Tasks without an icon are given the flag icon here, on the task object
					// itself.
					if (string.IsNullOrEmpty(t.Icon))
						t.Icon = SystemIcon.Flag.ToString();

					Model.Add(t);
				}
			}

			Page.TaskList.ReloadData(Model);

			SetNavBar();
            Page.UpdateUI(false);
		}

		/// <summary>
		/// Builds a fresh list of five choices on each call and marks the entry at
		/// SelectedStatusIndex as selected. The Index values match the list positions.
		/// </summary>
		public List<VPickerItem> GetChoices()
		{
			var choices = new List<VPickerItem>() 
			{
                new VPickerItem{Index = 0, Text = string.Empty},
				new VPickerItem { Selected = false, Index = 1, Text = AppStrings.Current.Unclaimed },
				new VPickerItem { Selected = false, Index = 2, Text = AppStrings.Current.Assigned},
				new VPickerItem { Selected = false, Index = 3, Text = AppStrings.Current.Overdue },
				new VPickerItem { Selected = false, Index = 4, Text = AppStrings.Current.Started }
			};
			choices[SelectedStatusIndex].Selected = true;

			return choices;
		}

		private VListItem GetTaskListItem(int position)
		{
			if (Model == null || 
				position < 0 || 
				position >= Model.Count ||
                position < 0)
				return new VListItem();

			var itemData = Model[position];

			// The first line of ToString becomes the title and the rest become the details. For
			// example, Pump check\nSite A\nDue today gives the title Pump check and the details
			// Site A\nDue today, once Substring strips the trailing newline the loop adds.
			var values = itemData.ToString().Split('\n');
            string details = "";
            for (var i=1; i<values.Length;i++)
                details += values[i] + "\n";

            details = details.Substring(0, details.Length - 1);

			var listItem = new VListItem();

			listItem.Thumb.Set(
				itemData.Icon,
                iconTint: itemData.IsOverdue ? VirtualUI.S.Color_Overdue : null);

            listItem.TitleLeft.Set(values[0],
                                   fontStyle: FontStyle.Bold,
                                   fontColor: itemData.IsOverdue ? VirtualUI.S.Color_Overdue : VirtualUI.S.Color_TextDark);

			listItem.SubLeft.Set(details,
								 fontColor: itemData.IsOverdue ? VirtualUI.S.Color_Overdue : VirtualUI.S.Color_TextLight,
                                 fontSize: VirtualUI.S.FontSize_S,
				                 maxLines : 2);

			listItem.ThumbRight.Set(SystemIcon.Forward.ToString(),
									size: 16,
                                    iconTint: VirtualUI.S.Color_TextLight);

            listItem.TitleRight.Set(itemData.ClaimedStatus,
                                    fontStyle: FontStyle.Bold,
                                    fontColor: itemData.ClaimedColour);

            listItem.Flex.AlignItems = FlexAlign.Center;
                
            listItem.ResolveExcludeds();
			return listItem;
		}

        protected override void SetNavBar()
        {
			base.SetNavBar();

            // Model?.Count yields null when Model is null, and null > 0 is false. So the map
            // button is configured only when at least one task has both a non-zero latitude and a
            // non-zero longitude.
            if (Model?.Count(o => o.CompleteAtLat != 0 && 
                                  o.CompleteAtLon != 0) > 0)
            {
                Page.NavBar.RightBtn0.Visible = true;
                Page.NavBar.RightBtn0.Text = T.Map;
                Page.NavBar.RightBtn0.ApplyDesignStyle(VirtualUI.P.Config.NavStyle);

                // The positions are collected when the button is tapped, from whatever Model holds
                // at that moment, skipping tasks with a zero coordinate.
                Page.NavBar.RightBtn0.Tapped = () => 
                {
                    var positions = new List<GeoPosition>();
                    
                    foreach (var task in Model)
                    {
                        if (task.CompleteAtLat != 0 && task.CompleteAtLon != 0)
                            positions.Add(new GeoPosition
                                          {
                                              Latitude = task.CompleteAtLat,
                                              Longitude = task.CompleteAtLon,
                                              Title = task.CompleteAtText,
                                              Subtitle = task.CompleteByText
                                          });
                    }

					AppConfig.Navigation.Navigate(AppView.MapDisplay, positions, T.Tasks, true);
                };
            }
        }

		public override void OnResume()
		{
            base.OnResume();

            FilterTasks();
		}

        public void TaskItemTapped(VListView v, int position)
        {
            if (Model == null ||
                position < 0 ||
                Model.Count <= position)
                return;
            
            var task = Model[position];
            if (task == null)
                return;

            // The row may be stale, so the task is fetched again by Id. If it is gone, the user is
            // alerted and OnResume re-runs the filter to refresh the list.
            var storedTask = Task.Get(task.Id);
            if (storedTask == null)
            {
                ShowAlert(T.TaskNoLongerAvailable);
                OnResume();
				return;
            }
            
            AppConfig.Navigation.Navigate(AppView.TaskDetail, storedTask.Id);
        }

        public override void Dispose()
        {
			if (_filterScheduler != null)
				_filterScheduler.Dispose();
			_filterScheduler = null;

            base.Dispose();
        }
    }
}
