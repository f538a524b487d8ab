/*
 * Shows a drawing page over the image at SketchPath where the user can draw, change the stroke
 * color and place image or text annotations, then hands the saved drawing back to BinaryPR.
 * InitialiseModel must run before InitialisePage, because the page setup and the ImgResizeTo
 * property both read BinaryPR. StartAnnotating switches the Annotate and Clear buttons to their
 * save and cancel roles, and FinishAnnotating switches them back. Changing the color rebuilds the
 * picker so its icons carry the new tint. Dispose writes the drawing to a sibling "_new.png" file
 * and reports it through HandleResult.
 */
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Config;
using Synotec.Mobile.Pages;
using Synotec.Mobile.Presenters.FormWidgets;
using Synotec.Mobile.UI;
using Synotec.Mobile.Utils;
using static Synotec.Mobile.UI.VirtualUI;
using System.IO;
using Synotec.Common;
using Synotec.Common.ServiceModel.Config;
using Synotec.Common.ServiceModel.Evaluation;
using Synotec.Common.ServiceModel.Screens.Config;
using Synotec.Mobile.Api;
using Synotec.Mobile.App;
using Synotec.Mobile.Utils.MobileCacheClients;
using Synotec.ServiceModel.Transform.Evaluate;
using Synotec.ServiceModel.Transform.OS;
using Synotec.ServiceModel.Transform.Forms;

namespace Synotec.Mobile.Presenters
{
	public class SketchPR : PagePresenterBase<object, SketchVPage>
	{
		public IBinaryWidgetPR BinaryPR { get; set; }
		public string SketchPath { get; set; }
		/// <summary>
		/// Reads through BinaryPR, so it fails until InitialiseModel has set it; Dispose passes it
		/// to SaveImage as the resize target.
		/// </summary>
		public int ImgResizeTo { get { return BinaryPR.Parent.ImgResizeTo; } }

		public SketchPR()
		{
			Title = T.CaptureDrawing;
		}

		protected override void InitialiseModel(object[] parameters)
		{
			// The first parameter must be the widget and the second the background path; a value
			// of the wrong type becomes null instead of throwing.
			BinaryPR = parameters[0] as IBinaryWidgetPR;
			SketchPath = parameters[1] as string;
		}

		protected override void InitialisePage()
		{
			base.InitialisePage();
			Page.SketchTitle.Set(BinaryPR.GetTitle(), S.Color_TextDark, FontStyle.Bold, S.FontSize_L);
			Page.ClearBtn
				.Set(T.Clear, bgColor: S.Color_RedBtnBg, tapped: () => 
				{
					// While an annotation is pending, this button cancels it and restores the
					// button captions; otherwise it clears the drawing.
					if (Page.DrawArea.IsAnnotating)
					{
						Page.DrawArea.CancelAnnotation();
						FinishAnnotating();
					}
					else
					{
						Page.DrawArea.Clear(false);
					}
				}
			);
			Page.AnnoBtn
				.Set(T.Annotate, bgColor: S.Color_DefaultBtnBg, tapped: () =>
				{
					// While an annotation is pending, this button commits it; otherwise it opens
					// the annotation picker.
					if (Page.DrawArea.IsAnnotating)
					{
						Page.DrawArea.CommitAnnotation();
						FinishAnnotating();
					}
					else
					{
						Page.AnnoImages.Visibility = Visibility.Visible;
					}
				}
			);
			Page.ScaleModeBtn
				.Set(fontColor: "#FFFFFF", enabledFn: v => false, bgColor: "#A9A9A9", visible: D.OS == DeviceOS.Windows, 
					fontSize: S.FontSize_M, tapped: () => 
					{
						Page.DrawArea.InStretchMode = !Page.DrawArea.InStretchMode;
						Page.ScaleModeBtn.UpdateUI();
					},
					textFn: (v) => Page.DrawArea.InStretchMode ? T.Scale : T.Stretch
				);
			Page.AnnoImages.Set(bgColor: "#FFFFFF", visibility: Visibility.Cloaked);
			Page.ColorBtn
				.Set(T.Color, bgColor: S.Color_GreenBtnBg, tapped: () => 
					{
						Page.DrawArea.PickColor(T.PickAColor, Page.DrawArea.StrokeColor);
					}
				);
			Page.DrawArea
				.Set(bgColor: "#FFFFFF", drawBgPath: SketchPath,
					colorChanged: (v) => 
					{
						SetAnnoImages(v.StrokeColor);
						Page.AnnoImages.UpdateUI();
					},
					strokeColor: "#000000"
				);
			// The picker's first tint matches the initial stroke color set on the draw area above.
			SetAnnoImages("#000000");
		}

		protected override bool CanShowForceSync { get { return false; } }

		public string GetAnnoTint(string tint, string icon)
		{
			// Returns null when every channel is 10 or less and the icon is a custom provider
			// icon, so that icon keeps its own colors; for example "#000000" gives 0,0,0 and
			// returns null, while "#FF0000" is returned unchanged.
			var rgb = tint.ToRGB();
			if (rgb.R <= 10 && rgb.B <= 10 && rgb.G <= 10 && AppUtils.IsCustomProviderIcon(AppConfig.Provider, icon))
			{
				return null;
			}
			return tint;
		}

		void SetAnnoImages(string tintColor)
		{
			// Builds 21 entries: the text entry first, then Anno1 through Anno20.
			Page.AnnoImages.Clear();
			AddAnnoImage(SystemIcon.AnnoText.ToString(), tintColor);

			for (var i = 1; i < 21; i++)
			{
				AddAnnoImage("Anno" + i, tintColor);
			}
		}

		void AddAnnoImage(string icon, string tint)
		{
			// Picker icons and placed annotations are 100 on tablets and 70 elsewhere.
			var size = D.IsTablet ? 100 : 70;
			Page.AnnoImages.Add(new VImage
			{
				Flex = { Margin = new FlexSpacing(5, 2) },
				Icon = icon,
				IconTint = GetAnnoTint(tint, icon),
				Size = size,
				Tapped = () =>
				{
					// The draw area gets a new VImage rather than the picker entry, with the tint
					// captured when the picker was built.
					if (icon != SystemIcon.AnnoText.ToString())
					{
						var img = new VImage
						{
							Icon = icon,
							IconTint = GetAnnoTint(tint, icon),
							Size = size
						};
						StartAnnotating(img);
					}
					else
					{
						Page.InputDialog.Title = T.Annotate;
						Page.InputDialog.HintText = T.TextHint;
						Page.InputDialog.Message = null;
						Page.InputDialog.Option1 = T.Ok;
						Page.InputDialog.Option2 = T.Cancel;
						Page.InputDialog.OptionSelected = (optResult) =>
						{
							// A dismissed dialog, a cancel or empty input adds nothing.
							if (optResult == null) return;
							if (optResult.Option == DialogOption.Option1 && optResult.Input.HasValue())
							{
								var text = new VLabel
								{
									FontColor = tint,
									FontSize = S.FontSize_L + 4,
									FontStyle = FontStyle.Bold,
									Text = optResult.Input
								};
								StartAnnotating(text);
							}
						};
						Page.InputDialog.Show();
					}
				}
			});
		}

		void StartAnnotating(VVisualElement anno)
		{
			var img = anno as VImage;
			if (img != null)
			{
				Page.DrawArea.AddAnnotationImage(img);
			}
			else
			{
				// Anything that is not a VImage is passed as a VLabel.
				Page.DrawArea.AddAnnotationText(anno as VLabel);
			}
			Page.AnnoBtn.Text = T.Save;
			Page.AnnoBtn.Text = T.Save;
			Page.ClearBtn.Text = T.Cancel;
			Page.ScaleModeBtn.Visible = true;
			Page.AnnoImages.Visibility = Visibility.Cloaked;
			ShowInfoMessage(D.MouseOnly ? T.AnnotationMouseHint : T.AnnotationTouchHint, 3000);
		}

		void FinishAnnotating()
		{
			Page.AnnoBtn.Text = T.Annotate;
			Page.ClearBtn.Text = T.Clear;
			Page.ScaleModeBtn.Visible = false;
			Page.AnnoImages.Visibility = Visibility.Cloaked;
		}

		public void HandleResult(string imgPath)
		{
			// Without a path, the widget only stops waiting; in both cases the screen's answers
			// are saved without evaluating constraints.
			if (imgPath.HasValue())
			{
				BinaryPR.SetBinaryData(imgPath);
			}
			else
			{
				BinaryPR.IsWaitingForData = false;
			}
			BinaryPR.Parent.SaveAnswersForCurrentScreen(evaluateConstraints: false);
		}

		public override void Dispose()
		{
			if (Page?.DrawArea != null)
			{
				var imgPath = string.Empty;
				if (!string.IsNullOrWhiteSpace(SketchPath))
				{
					// For example, /x/photo.jpg becomes /x/photo_new.png.
					imgPath = Path.Combine(Path.GetDirectoryName(SketchPath), $"{Path.GetFileNameWithoutExtension(SketchPath)}_new.png");
					Page.DrawArea.SaveImage(imgPath, SketchPath, ImgResizeTo);
				}
				// Runs even when there is no SketchPath, passing an empty path.
				HandleResult(imgPath);
			}
			BinaryPR = null;
			base.Dispose();
		}
	}
}
