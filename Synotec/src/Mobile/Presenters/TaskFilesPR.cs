/*
 * Lists the files attached to one task and opens a file when its row is tapped. Each row shows a
 * file-type badge, the name, the size and an optional description. The task arrives as
 * parameters[0] and becomes the model. The item list and the empty-list placeholder use opposite
 * tests on the file count. OnResume reloads the list from Model.Files each time the page returns
 * to view.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.ServiceModel.Screens;
using IO = System.IO;
using Synotec.Common.Utils;
using Synotec.Mobile.Services;
using Synotec.Mobile.Pages;

namespace Synotec.Mobile.Presenters
{
    public class TaskFilesPR : PagePresenterBase<Task, TaskFilesVPage>
    {
		public TaskFilesPR()
        {
            Title = T.Files;
		}

        protected override void InitialiseModel(object[] parameters)
        {
            Model = (Task)parameters[0];
		}

        protected override void InitialisePage()
        {
            base.InitialisePage();

			Page.ItemsList.Set(
				GetListItem,
				ItemTapped,
				v => Model.Files.Count() > 0);

            Page.EmptyList.Set(
                null,
                null,
                null,
                null, null,
                v => Model.Files.Count() == 0,
                null);

            // The title set in the constructor is formatted into the empty-screen message.
            Page.EmptyList.Title.Text = string.Format(T.ScreenIsEmpty,
                                                      Title);
            Page.EmptyList.Icon.Icon = SystemIcon.List.ToString();
        }

		public override void OnResume()
		{
			base.OnResume();

			Page.ItemsList.ReloadData(Model.Files);
		}

        private VListItem GetListItem(int index)
        {
			var listItem = new VListItem();
			listItem.Flex.AlignItems = FlexAlign.Center;

			var f = Model.Files[index];

			// The badge text is the extension without its dot, upper-cased: a file named
			// report.pdf gives PDF, and a name with no extension gives an empty badge.
			listItem.ThumbBox.Set(
                IO.Path.GetExtension(f.Name).Replace(".", "").ToUpperSafe(),
                fontColor: "#FFFFFF",
                bgColor: f.Name.GetColorForFileType(AppConfig.Styles.Color_UnSelectedBg),
                fontSize : AppConfig.Styles.FontSize_S);

            listItem.TitleLeft.Set(IO.Path.GetFileName(f.Name));
            listItem.TitleLeft.Flex.Grow = 1;

            listItem.TitleRight.Set(f.FileSize.ToFileSizeText(),
                                    fontSize: AppConfig.Styles.FontSize_S);
            listItem.TitleRight.Flex.Padding = FlexExtensions.Left(10);

            listItem.SubLeft.Set(f.Desc,
                                 fontColor: "#808080",
                                 fontStyle: FontStyle.Italic,
                                 fontSize: AppConfig.Styles.FontSize_S,
                                 visible: !string.IsNullOrEmpty(f.Desc));

            listItem.ResolveExcludeds();

			// These widths are set after ResolveExcludeds, so any width that call assigns to the
			// two titles is overwritten with NaN.
			listItem.TitleLeft.Flex.Width = float.NaN;
			listItem.TitleRight.Flex.Width = float.NaN;
            return listItem;
        }

        public void ItemTapped(VListView v, 
                               int position)
        {
            if (Model?.Files == null ||
                Model.Files.Count <= position ||
                position < 0)
                return;

            var f = Model.Files[position];
            
            AppConfig.Navigation.OpenFileAsync(
                Model.GetFilePath(f.Name),
                Model.Id,
                TransferType.TaskFile,
                (result) =>
                {
                    // Only a non-empty result string from the open call is shown as an alert.
                    if (result.HasValue())
                        ShowAlert(result);
                });
        }
    }
}
