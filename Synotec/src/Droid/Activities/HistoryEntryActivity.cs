/*
 * Shows a read-only list of a saved entry's answers, rebuilt from the view model on every resume.
 * Each answer normally produces a question label and then a view chosen by its type: an image, a
 * play button for video or audio, a static map with coordinates, or plain text. Repeat-group
 * answers add only a grey label, once per group name. The helper methods append views to
 * _answersLayout, so that field must be looked up before they are called.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Synotec.Common;
using Synotec.Droid.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Abstraction;
using Synotec.Mobile.UI;
using Synotec.Mobile.ViewModels;

namespace Synotec.Droid.Activities
{
    [Activity(Theme = "@style/Theme.Synotec")]
    public class HistoryEntryActivity : ShelledActivityBase<HistoryEntryVM>
    {
        private LinearLayout _answersLayout;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.HistoryEntryView);
        }

        protected override void OnResume()
        {
            base.OnResume();

            _answersLayout = FindViewById<LinearLayout>(Resource.Id.screenAnswers);
            // Clearing first stops each resume from adding a second copy of every answer.
            _answersLayout.RemoveAllViews();

            // Names of repeat groups that already have a label, so repeated instances of one group
            // show a single label.
            var repeatGroupLabelsCompleted = new List<string>();

            foreach (var answer in ViewModel.Model.Answers)
            {
                // A repeat-group answer whose name is already listed falls through both branches
                // and adds nothing.
                if (answer.Type == FormElementType.RepeatGroup && !repeatGroupLabelsCompleted.Contains(answer.Name))
                {
                    repeatGroupLabelsCompleted.Add(answer.Name);
                    AddQuestionText(answer.QuestionText, "#dddddd".ToColor()); //Grey-ish to highlight these labels and separate each group individually
                }
                else if (answer.Type != FormElementType.RepeatGroup)
                {
                    AddQuestionText(answer.QuestionText, AppConfig.Styles.Color_QuestionTextBg.ToColor());
                }

                // Repeat-group answers stop here, with no answer view.
                if (answer.Type != FormElementType.RepeatGroup)
                {
                    if (answer.Type == FormElementType.Image)
                    {
                        AddAnswerImage(ViewModel.Model.GetFilePath(answer.GetImageFileName()), null);
                    }
                    else if (answer.Type == FormElementType.Video)
                    {
                        var playBtn = LayoutUtils.GetGradientButton(this, AppConfig.Styles.Color_GreenBtnBg.ToColor());
                        playBtn.Text = AppStrings.Current.PlayVideo;
                        // The lambda captures this iteration's answer, so each button plays its
                        // own item.
                        playBtn.Click += (sender, e) =>
                        {
                            ViewModel.Play_Execute(answer);
                        };
                        _answersLayout.AddView(playBtn);
                    }
                    else if (answer.Type == FormElementType.Audio)
                    {
                        var playBtn = LayoutUtils.GetGradientButton(this, AppConfig.Styles.Color_GreenBtnBg.ToColor());
                        playBtn.Text = AppStrings.Current.PlayAudio;
                        playBtn.Click += (sender, e) =>
                        {
                            // Failures thrown while navigating are logged and shown as an alert
                            // instead of escaping the click handler.
                            try { AppConfig.Navigation.Navigate(AppView.ExtAudioPlay, new object[] { ViewModel.Model.GetFilePath(answer.Value) }); }
                            catch (Exception ex) { AppConfig.Logger.Error(this, ex); ViewModel.SetAlert(AppStrings.Current.CouldNotPlayAudio); }
                        };
                        _answersLayout.AddView(playBtn);
                    }
                    else if (answer.Type == FormElementType.GeoPoint)
                    {
                        //Add the static map image
                        var imageUrl = answer.GetStaticMapImageUrl();
                        // Passing null as the path sends the method down its URL branch.
                        AddAnswerImage(null, imageUrl);

                        //Add the text (coordinates / address)
                        AddAnswerText(answer.GetGPSDisplay(), AppConfig.Styles.FontSize_S);
                    }
                    else
                    {
                        // Multi-select values are stored pipe-separated, so "red|blue" shows as
                        // "red, blue".
                        AddAnswerText(answer.Type == FormElementType.SelectMulti
                                           ? answer.Value.Replace("|", ", ")
                                           : answer.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Question labels are bold on the given background, with a 10 dp top margin that separates
        /// them from the previous answer.
        /// </summary>
        protected void AddQuestionText(string text, Color bgColor)
        {
            var question = new TextView(this);
            question.Text = text;
            question.TextSize = AppConfig.Styles.FontSize_M;
            question.SetTypeface(null, TypefaceStyle.Bold);
            question.SetTextColor(AppConfig.Styles.Color_TextDark.ToColor());
            question.SetPadding(10.Dps(), 5.Dps(), 10.Dps(), 5.Dps());
            question.SetBackgroundColor(bgColor);
            using (var lp = LayoutUtils.LayoutFillWidthWrapHeight())
            {
                lp.TopMargin = 10.Dps();
                question.LayoutParameters = lp; 
            }
            _answersLayout.AddView(question);
        }

        /// <summary>
        /// Default overload with the medium font size; GeoPoint text passes the small size instead.
        /// </summary>
        protected void AddAnswerText(string text)
        {
            AddAnswerText(text, AppConfig.Styles.FontSize_M);
        }
        protected void AddAnswerText(string text, int fontSize)
        {
            TextView answer = new TextView(this); 
            answer.Text = text;
            answer.TextSize = fontSize;
            answer.SetTextColor(AppConfig.Styles.Color_TextDark.ToColor());
                answer.SetPadding(10.Dps(), 5.Dps(), 10.Dps(), 5.Dps());
            using (var lp = LayoutUtils.LayoutFillWidthWrapHeight())            
                answer.LayoutParameters = lp;            
            _answersLayout.AddView(answer); 
        }

        /// <summary>
        /// Exactly one source is used: a non-null imagePath loads a local file, otherwise imageUrl
        /// is fetched. The view is fixed at 60% of the screen width, for example 648 pixels on a
        /// screen 1080 pixels wide.
        /// </summary>
        protected void AddAnswerImage(string imagePath, string imageUrl)
        {
            ImageView answerImg = new ImageView(this);
            answerImg.SetAdjustViewBounds(true);
            answerImg.SetPadding(5.Dps(), 5.Dps(), 5.Dps(), 5.Dps());
            _answersLayout.AddView(answerImg);
            var maxWidth = (int)(AppConfig.DeviceInfo.ScreenWidth * 0.6);
            using (var lp = LayoutUtils.LayoutFillWidthWrapHeight())
            {
                lp.Gravity = GravityFlags.CenterHorizontal | GravityFlags.Top;
                lp.Width = maxWidth;
                answerImg.LayoutParameters = lp;
            }
            if (imagePath != null)
            {
                // The bitmap is decoded no larger than the view width or the screen height, for
                // example min(648, 1920) = 648.
                int canvasSize = Math.Min(answerImg.LayoutParameters.Width, AppConfig.DeviceInfo.ScreenHeight);
                using (var bmp = DroidUtils.LoadAndResizeBitmap(imagePath, canvasSize))
                {
                    if (bmp != null)
                        answerImg.SetImageBitmap(bmp);
                    else
                        answerImg.Visibility = ViewStates.Gone; //like invalid image
                }
            }
            else
            {
                using (var image = DroidImageLoader.RequestImage(imageUrl))
                {
                    // Narrow remote images are stretched to the full width. A 324x200 image with
                    // maxWidth 648 gets scale 2 and height 400, and FitXy makes it fill that box.
                    if (image.Bitmap.Width < maxWidth)
                    {
                        answerImg.SetAdjustViewBounds(false);
                        var scale = (double)maxWidth / image.Bitmap.Width;
                        answerImg.LayoutParameters.Height = (int)(image.Bitmap.Height * scale);
                        answerImg.SetScaleType(ImageView.ScaleType.FitXy);
                    }
                    answerImg.SetImageDrawable(image);
                }
            }
        }
    }
}
