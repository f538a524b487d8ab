/*
 * Builds the rows of a detail screen for one data-source record. Initialise takes the screen id
 * and the record key. Load downloads the screen's first data source when needed, finds the row
 * whose value equals the key, and turns each visible layout control into a DetailLine with its
 * label, right text, button and interaction worked out. The matched row and the data-source
 * headers are kept in fields that Load, EvalBoolean, EvalText and PrepareInteraction all evaluate
 * formulas against. Opening another screen subscribes to data-source update messages, so a changed
 * source triggers a forced Reload; Dispose removes those subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Synotec.Common;
using Synotec.Common.RowFormulaFunctions;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile.Models;
using Synotec.Mobile.UI;
using Synotec.ServiceModel.Operations;
using NRosa.Core.Model.Utils;
using ServiceStack;
using ServiceStack.Text;
using Synotec.Mobile.Workers;
using TinyMessenger;

namespace Synotec.Mobile.ViewModels
{
    public class DetailVM : ScreenViewModelBase<DetailScreen>
    {
        /// <summary>
        /// Key of the record shown, taken from the second Initialise parameter. When it is null,
        /// Reload returns false and Load skips the data-source lookup; when it is empty,
        /// EvalBoolean falls back to the base evaluation.
        /// </summary>
        private string _dsItemValue; 
        /// <summary>
        /// Row matched by Load. It stays null when no row's value equals the key, and then
        /// EvalBoolean returns false for any non-empty formula.
        /// </summary>
        private RowData _dsItem;
        /// <summary>
        /// Headers of the loaded data source, passed with the row to every formula so that
        /// placeholders can resolve columns.
        /// </summary>
        private List<HeaderConfig> _dsHeaders; 
        /// <summary>
        /// Column indexes the layout consumes. Load resets it to just column 0, and BackCompatLt435
        /// adds bound columns without duplicates.
        /// </summary>
        private readonly List<int> _usedCols = new List<int>();
        /// <summary>
        /// Cached between Load calls; Reload sets it to null so that the next Load downloads the
        /// source and loads its rows again.
        /// </summary>
        private DataSource _dataSource;
        /// <summary>
        /// Non-null while subscribed; SubscribeToMessengerHub checks them so it never subscribes
        /// twice.
        /// </summary>
        private TinyMessageSubscriptionToken _dsUpdateStartToken, _dsUpdateEndToken;

        public DetailVM()
        {
            ItemSelected_Command = new DelegateCommand(ItemSelected_Execute);
        }

        public List<DetailLine> DetailLines { get; set; }

        public bool IsLoaded { get; set; }

        public override void Initialise(object[] parameters)
        {
            base.Initialise(parameters);

            // Expects the screen's Guid at index 0 and the record key at index 1. A second value
            // that is not a string gives a null key, and Reload then returns false.
            Model = Screen.Get<DetailScreen>((Guid)parameters[0]);
            _titleBar = Model.Layout.GetTitleBar();
            _dsItemValue = parameters[1] as string;
            SetTitleBar();
        }

        /// <summary>
        /// Returns true for an empty formula and defers to the base evaluation when there is no
        /// key. With a key but no matched row it returns false; otherwise it prepares the formula
        /// and tests it against the matched row and headers.
        /// </summary>
        protected override bool EvalBoolean(string formula)
        {
            if (String.IsNullOrEmpty(formula))
                return true;

            if (string.IsNullOrEmpty(_dsItemValue))
                return base.EvalBoolean(formula);

            if (_dsItem == null)
                return false;

            var rowFormula = new RowFormula(formula, FormulaPlaceholderType.This, _dsHeaders);
            rowFormula.Prepare();

            return rowFormula.IsTrueForFormula(_dsItem, _dsHeaders);
        }

        /// <summary>
        /// Stops when the base reload declines or no key was given. Otherwise it forces a fresh
        /// fetch through Load; an exception is logged and the busy state is still cleared before
        /// returning true.
        /// </summary>
        public override bool Reload(bool callerIsBackground, bool force)
        {
            if (!base.Reload(callerIsBackground, force))
                return false;

            if (_dsItemValue == null)
                return false;

            SetBusy(true, AppStrings.Current.Loading);

            try
            {
                // Clearing both makes Load download the source and match the row again instead of
                // reusing the cached ones.
                _dataSource = null;
                _dsItem = null;
                Load();
            }

            catch (Exception ex)
            {
                AppConfig.Logger.Error("DetailActivity.OnResume", ex.Message);
            }

            SetBusy(false);
            return true;
        }

        /// <summary>
        /// Only the first id in DataSourceIds is used. With no key or no data source id, the lines
        /// are still built, with a null row and null headers passed to the formulas.
        /// </summary>
        public void Load()
        {
            if (_dsItemValue != null && Model.DataSourceIds != null && Model.DataSourceIds.Count > 0)
            {
                var dsId = Model.DataSourceIds[0];
                if (_dataSource == null)
                {
                    try
                    {
                        // A download failure ends Load early with a critical error, leaving
                        // DetailLines and IsLoaded as they were.
                        _dataSource = TransferScheduler.CheckAndDownloadDataSource(dsId);
                    }
                    catch (Exception ex)
                    {
                        AppConfig.Logger.Error(this, ex);
                        SetBusy(false);
                        SetCriticalError(ex.Message);
                        return;
                    }
                    // Rows are loaded only for the columns the screen binds, worked out from the
                    // downloaded headers.
                    var colsList = Model.GetDSColumnBinds(_dataSource.Headers);
                    _dataSource.LoadRows(colsList);
                }

                if (_dsItem == null)
                    _dsItem = _dataSource.Rows.FirstOrDefault(w => w.GetValue() == _dsItemValue);
                _dsHeaders = _dataSource.Headers;
            }

            _usedCols.Clear();
            _usedCols.Add(0); //not very interesting. Index 0 always used.

            DetailLines = new List<DetailLine>();
            // Controls of type none are skipped, and so is any control whose Visibility formula is
            // false for the row; Index therefore numbers only the lines actually added.
            foreach (var control in Model.Layout.Controls.Where(c => c.Type != DetailDesignControlType.none).ToList())
            {
                if (!String.IsNullOrEmpty(control.Visibility))
                {
                    var formula = new RowFormula(control.Visibility, FormulaPlaceholderType.This, _dsHeaders);
                    if (!formula.IsTrueForFormula(_dsItem, _dsHeaders))
                        continue;
                }

                // Index equals the line's position in DetailLines, which ItemSelected_Execute
                // relies on to find the line from the selection parameter.
                var lineIndex = DetailLines.Count;
                var label = control.Label != null ? EvalText(control.Label) : string.Empty;
                var labelRight = control.RightBtn0 != null ? EvalText(control.RightBtn0.Title) : string.Empty;
                // Defaults: a bold dark label when the control has no label style, a plain dark
                // right label when there is no right button, and the deprecated interaction when
                // there is no right button.
                var line = new DetailLine
                {
                    Label_Text = label,
                    Label_Style = control.LabelStyle ?? new ScreenDesignFontStyle { Color = AppConfig.Styles.Color_TextDark, Decor = ScreenDesignFontDecor.Bold },
                    DisplayIcon = control.DisplayIcon,
                    LabelRight_Text = labelRight,
                    LabelRight_Style = control.RightBtn0 == null ? new ScreenDesignFontStyle { Color = AppConfig.Styles.Color_TextDark } : control.RightBtn0.Style,
                    Interaction = control.RightBtn0 != null ? control.RightBtn0.Interaction : control.DeprecatedInteraction,
                    BgColor = control.BgColor,
                    Index = lineIndex
                };

                if (control.RightBtn0 != null)
                {
                    // The background counts as custom only when the normalised hex is non-empty
                    // and differs from #ffffff.
                    var hexColor = SharedUtils.NormaliseColorHex(control.RightBtn0.BgColor);
                    var hasCustomBgColor = !string.IsNullOrEmpty(hexColor) && hexColor != "#ffffff";

                    // An icon or a custom background turns the right item into a button, sized
                    // Large with a custom background and Medium with only an icon.
                    if (!string.IsNullOrEmpty(control.RightBtn0.Icon) || hasCustomBgColor)
                    {
                        line.LabelRight_Text = string.Empty;     // Do not show label text to left of button if we are creating a button

                        line.Button = control.RightBtn0.ToUIElement(ScreenDesignFieldSize.Medium, lineIndex, labelRight);
                        line.Button.Size = hasCustomBgColor ? ScreenDesignFieldSize.Large : ScreenDesignFieldSize.Medium;        // NB. this should just be over-ridden by the user if they have specific size in mind
                    }
                }

                // Runs after the new-style setup so that, for controls without RightBtn0, it can
                // overwrite the right text, section fields and interaction.
                BackCompatLt435(control, line);

                // The path is derived from the final right text; a non-null result makes the line
                // show an image instead of text through Image_Visible and Text_Visible.
                line.Image_ImagePath = SharedUtils.GetImageHyperlink(line.LabelRight_Text);

                DetailLines.Add(line);
            }

            // Set only after a full build; the change notification then tells the view to redraw
            // with the new list.
            IsLoaded = true;
            RaisePropertyChanged("DetailLines");
            SetTitleUI();
        }

        /// <summary>
        /// Applies deprecated layout fields when the control has no RightBtn0: right text from
        /// DeprecatedDetailText, section styling for section headers and, when a row is matched,
        /// the deprecated interaction and column binding.
        /// </summary>
        private void BackCompatLt435(DetailDesignControl control, DetailLine line)
        {
            // The following is here only for backwards compatibility. Layouts before version 4.3.5 had to include text (Label + DetailText)

            if (control.RightBtn0 != null) return;      // This is a new version layout. No need to worry about backwards compatibility

            line.LabelRight_Text = control.DeprecatedDetailText != null ? control.DeprecatedDetailText.GetDefaultText() : string.Empty;

            if (control.Type == DetailDesignControlType.sectionHeader)
            {
                line.IsSection = true;
                line.Label_Text = control.Title != null ? control.Title.GetDefaultText() : string.Empty;
                line.BgColor = control.DeprecatedHeaderBackground;
                line.UseGroupedSectionStyle = control.DeprecatedUseGroupedStyle;
            }

            if (_dsItem != null)
            {
                #region old DSColumnBind functionality

                if (control.DeprecatedInteraction != null)
                {
                    // A new interaction is built so that the row substitution below leaves the
                    // control's stored value unchanged.
                    line.Interaction = new ScreenDesignInteraction
                    {
                        InteractionType = control.DeprecatedInteraction.InteractionType,
                        InteractScreen = control.DeprecatedInteraction.InteractScreen,
                        InteractValue = control.DeprecatedInteraction.InteractValue
                    };
                    // A literal value takes precedence and has its placeholders filled from the
                    // row. Only when it is empty is InteractValueBind read as a column index.
                    if (!string.IsNullOrEmpty(control.DeprecatedInteraction.InteractValue))
                    {
                        var usesFormulaParam = control.DeprecatedInteraction.OpensScreenWithFormulaParameter();
                        line.Interaction.InteractValue = FormulaUtils.ReplaceWithRowValues(control.DeprecatedInteraction.InteractValue, _dsItem, _dsHeaders, FormulaPlaceholderType.This, usesFormulaParam);
                    }
                    else if (control.DeprecatedInteraction.InteractValueBind != null)
                    {
                        var colBind = control.DeprecatedInteraction.InteractValueBind.Value;
                        // An out-of-range column leaves the copied value in place, but the column
                        // is still recorded as used.
                        if (colBind < _dsItem.Data.Count)
                            line.Interaction.InteractValue = _dsItem.Data[colBind];
                        _usedCols.AddIfNotExists(colBind);
                    }
                }

                // -1 means there is no usable column index. Otherwise the right text is cleared
                // and replaced by the row's cell, or the cell goes into the label for section
                // lines.
                var index = _dataSource.GetColumnIndexIfInRange(control.DeprecatedDSColumnBind);
                if (index != -1)
                {
                    line.LabelRight_Text = string.Empty;
                    // A row with fewer cells than the index leaves the text empty instead of
                    // throwing.
                    if (index < _dsItem.Data.Count)
                    {
                        if (line.IsSection)
                            line.Label_Text = _dsItem.Data[index];
                        else
                            line.LabelRight_Text = _dsItem.Data[index];
                    }
                    _usedCols.AddIfNotExists(index);

                    // The format is applied by the column's data type. DateTime cells are parsed
                    // and then formatted, and Number cells are parsed as double. Other cells are
                    // formatted only when the pattern holds a {0 placeholder; for example, the
                    // text abc with format {0} km becomes abc km.
                    if (line.LabelRight_Text != null && !string.IsNullOrEmpty(control.Format))
                    {
                        var colType = ItemDataType.String;
                        if (_dataSource != null)
                            colType = _dsHeaders[index].DataType;

                        if (colType == ItemDataType.DateTime)
                        {
                            var dt = DateHelper.ParseDateTime(line.LabelRight_Text);
                            // A date that cannot be parsed keeps its raw text.
                            if (dt != null)
                                line.LabelRight_Text = dt.Value.ToString(control.Format);
                        }
                        else if (colType == ItemDataType.Number)
                        {
                            var val = SharedUtils.ParseDoubleSafe(line.LabelRight_Text);
                            line.LabelRight_Text = val.ToString(control.Format);
                        }
                        else if (control.Format.Contains("{0"))
                        {
                            line.LabelRight_Text = String.Format(control.Format, line.LabelRight_Text);
                        }
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Returns empty for a missing text. Otherwise it evaluates the default-language text
        /// through the evaluation context against the current row and headers, which are null until
        /// a row is matched.
        /// </summary>
        public string EvalText(ScreenDesignTranslationText stt)
        {
            if (stt == null)
                return string.Empty;

            return FormulaUtils.EvalText(_evalContext, stt.GetDefaultText(), _dsItem, _dsHeaders);
        }

        /// <summary>
        /// Rebuilds the lines from the cached source and row without downloading again. Errors are
        /// logged, and only XPath exceptions become a critical error.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            SetBusy(true, AppStrings.Current.Loading);

            try
            {
                Load();
            }
            catch (Exception ex)
            {
                AppConfig.Logger.Error("DetailActivity.OnResume", ex.Message);

                if (ex is NRosa.Xpath.XPathException)
                    SetCriticalError(ex.Message, ex);
            }

            SetBusy(false);
        }

        #region commands

        public DelegateCommand ItemSelected_Command { get; set; }
        public virtual void ItemSelected_Execute(object parameter)
        {
            // The parameter is the line's Index, which equals its list position because Load
            // assigns Index from the count before adding the line.
            var index = (int)parameter;
            var line = DetailLines[index];
            if (line == null || line.Interaction == null)
                return;

            // The title sent with the interaction is the button's label when the line has a
            // button, and the right text otherwise.
            var title = line.Button != null ? line.Button.Label_Text : line.LabelRight_Text;
            RunInteraction(line.Interaction, line.Interaction.InteractValue, title);
        }

        /// <summary>
        /// Fills row values into a non-empty value only when a data source is loaded. It returns a
        /// copy, so the line's own interaction is left untouched. Opening another screen also
        /// subscribes this view model to data-source update messages.
        /// </summary>
        protected override ScreenDesignInteraction PrepareInteraction(ScreenDesignInteraction interaction, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var usesFormulaParam = interaction.OpensScreenWithFormulaParameter();
                if (_dataSource != null)
                    value = FormulaUtils.ReplaceWithRowValues(value, _dsItem, _dsHeaders, FormulaPlaceholderType.This, usesFormulaParam);
            }

            var tempInteraction = new ScreenDesignInteraction
            {
                InteractionType = interaction.InteractionType,
                InteractScreen = interaction.InteractScreen,
                InteractValue = value
            };

            if (tempInteraction.InteractionType == InteractionType.OpenScreen)
                SubscribeToMessengerHub();
            
            return tempInteraction;
        }

        /// <summary>
        /// Subscribes at most once per message type. Both handlers ignore messages for other data
        /// sources, or any message when no source is loaded. A start message shows the busy
        /// indicator; an end message shows an alert for any error text and forces a background
        /// Reload when the data changed.
        /// </summary>
        private void SubscribeToMessengerHub()
        {
            if (_dsUpdateStartToken == null)
            {
                _dsUpdateStartToken = AppConfig.MessengerHub.Subscribe<DSUpdateStartMessage>(m =>
                {
                    if (_dataSource == null || m.DataSourceId != _dataSource.Id) return;

                    SetBusy(true, AppStrings.Current.Loading);
                });
            }

            if (_dsUpdateEndToken == null)
            {
                _dsUpdateEndToken = AppConfig.MessengerHub.Subscribe<DSUpdateEndMessage>(m =>
                {
                    if (_dataSource == null || m.DataSourceId != _dataSource.Id) return;

                    if (!string.IsNullOrWhiteSpace(m.ErrorMessage))
                        SetAlert(AppStrings.Current.DataSourceUpdateError.FormatWith(m.ErrorMessage), true);

                    if (m.DataSourceChanged)
                        Reload(true, true);
                });
            }
        }

        /// <summary>
        /// Sets each token to null after unsubscribing, so a later SubscribeToMessengerHub can
        /// subscribe again.
        /// </summary>
        private void UnSubscribeFromMessengerHub()
        {
            if (_dsUpdateStartToken != null)
            {
                AppConfig.MessengerHub.Unsubscribe<DSUpdateStartMessage>(_dsUpdateStartToken);
                _dsUpdateStartToken = null;
            }

            if (_dsUpdateEndToken != null)
            {
                AppConfig.MessengerHub.Unsubscribe<DSUpdateEndMessage>(_dsUpdateEndToken);
                _dsUpdateEndToken = null;
            }
        }

        /// <summary>
        /// Removes the hub subscriptions before base disposal so their handlers no longer call into
        /// this view model.
        /// </summary>
        public override void Dispose()
        {
            UnSubscribeFromMessengerHub();
            base.Dispose();
        }

        #endregion
    }

    /// <summary>
    /// One rendered row of the detail list; whether it shows an image or text follows from whether
    /// Image_ImagePath is set.
    /// </summary>
    public class DetailLine : UIElementConfig
    {
        public bool IsSection { get; set; }
        public bool UseGroupedSectionStyle { get; set; }
        public string DisplayIcon { get; set; }

        public string Image_ImagePath { get; set; }
        public bool Image_Visible
        {
            get
            {
                return Image_ImagePath != null;
            }
        }
        public ScreenDesignFontStyle HeaderStyle { get; set; }
        public bool Text_Visible
        {
            get
            {
                return !Image_Visible;
            }
        }

        /// <summary>
        /// True when either the button or the line itself carries an interaction whose type is not
        /// None.
        /// </summary>
        public bool HasInteraction()
        {
            return (Button != null && Button.Interaction != null && Button.Interaction.InteractionType != InteractionType.None)
                || (Interaction != null && Interaction.InteractionType != InteractionType.None);
        }
    }

    public class DSUpdateStartMessageVM : ITinyMessage
    {
        public object Sender { get; private set; }
        public Guid DataSourceId { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class DSUpdateEndMessageVM : ITinyMessage
    {
        public object Sender { get; private set; }
        public Guid DataSourceId { get; set; }
        public bool DataSourceChanged { get; set; }
        public string ErrorMessage { get; set; }
    }
}
