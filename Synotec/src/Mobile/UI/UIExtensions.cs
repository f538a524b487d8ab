/*
 * Holds UI helpers shared by the mobile views. DelegateCommand adapts delegates to ICommand.
 * UIExtensions maps screen-design buttons and sizes to display values and checks whether an
 * interaction opens a screen that takes a formula parameter. UIElementConfig describes one
 * displayable element, and views such as the spinner read labels and selection from it.
 */
using Synotec.Mobile.Abstraction;

using Synotec.Common.ServiceModel.Forms;
using Synotec.Common.ServiceModel.Mobile;
using Synotec.Common.ServiceModel.Screens;
using NRosa.Core.Model;
using Synotec.Common;
using Synotec.Common.ServiceModel.Setup;
using Synotec.Common.Utils;
using System.Windows.Input;
using System;
using Synotec.Mobile.Utils;
using Screen = Synotec.Mobile.Models.Screen;

namespace Synotec.Mobile.UI
{
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// With no predicate, CanExecute always returns true.
        /// </summary>
        public DelegateCommand(Action<object> execute) : this(execute, () => { return true; })
        {
            _execute = execute;
        }

        public DelegateCommand(Action<object> execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }
        /// <summary>
        /// Starts with an empty handler, so raising the event never meets a null delegate.
        /// </summary>
        public event EventHandler CanExecuteChanged = (a, b) => { };

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public bool CanExecute(object parameter)
        {
            // The parameter is ignored; only the stored predicate decides.
            return _canExecute();
        }

        /// <summary>
        /// Call after anything the predicate reads has changed, so bound controls query CanExecute
        /// again.
        /// </summary>
        public void InvalidateCanExecute()
        {
            CanExecuteChanged(this, EventArgs.Empty);
        }
    }

    public static  class UIExtensions
    {

        /// <summary>
        /// Returns false for a null interaction or any type other than OpenScreen. Otherwise the
        /// latest Screen stored under the interaction's open key must exist and have
        /// HasFormulaParameter set.
        /// </summary>
        public static bool OpensScreenWithFormulaParameter(this ScreenDesignInteraction interaction)
        {
            if (interaction == null)
                return false;

            if (interaction.InteractionType == InteractionType.OpenScreen)
            {
                var screen = Screen.GetLatest<Screen>(interaction.GetOpenKey());

                return screen != null && screen.HasFormulaParameter;
            }

            return false;
        }

        /// <summary>
        /// Copies the button's design onto a new element at the given index. A non-empty labelText
        /// overrides the title, which otherwise gives its default text, or null when Title is null.
        /// HasInteraction is true only when an interaction exists and its type is not None.
        /// </summary>
        public static UIElementConfig ToUIElement(this ScreenDesignButton btn, ScreenDesignFieldSize size, int index, string labelText = null)
        {
            var element = new UIElementConfig
            {
                Size = size,
                BgColor = btn.BgColor,
                Thumb_Icon = btn.Icon,
                Label_Text = !string.IsNullOrEmpty(labelText) ? labelText : btn.Title?.GetDefaultText(),
                Label_Style = btn.Style,
                Index = index,
                Interaction = btn.Interaction,
                HasInteraction = btn.Interaction != null && btn.Interaction.InteractionType != InteractionType.None
            };

            return element;
        }

        /// <summary>
        /// Maps Large and Small to the large and small configured font sizes; every other size,
        /// including Medium, gets the medium size.
        /// </summary>
        public static int ToFontPoints(this ScreenDesignFieldSize size)
        {
            
            var fontSize = AppConfig.Styles.FontSize_M;
            if (size == ScreenDesignFieldSize.Large)
                fontSize = AppConfig.Styles.FontSize_L;
            else if (size == ScreenDesignFieldSize.Small)
                fontSize = AppConfig.Styles.FontSize_S;

            return fontSize;
        }
    }

    /// <summary>
    /// Mutable description of one element; Color is its only computed member.
    /// </summary>
    public class UIElementConfig
    {
        public string Label_Text {get;set;}
        public string LabelRight_Text {get;set;}
        public string SubLeft_Text {get;set;}
        public string SubRight_Text {get;set;}
        public ScreenDesignFontStyle Label_Style {get;set;}
        public ScreenDesignFontStyle LabelRight_Style {get;set;}
        public ScreenDesignFontStyle SubLeft_Style {get;set;}
        public ScreenDesignFontStyle SubRight_Style {get;set;}
        public string Icon_Name {get;set;} //FontAwesome
        public string Thumb_Url {get;set;}
        public string Thumb_Icon {get;set;} //FontAwesome
        public string Thumb_Text {get;set;}
        public string ThumbBg { get; set; } //background color
        public bool IsHidden {get;set;}
        public bool IsSelected { get; set; }
        
        public bool HasInteraction { get; set; }
        public ScreenDesignInteraction Interaction { get; set; }
        public int Index {get; set; }
        public string Data { get; set; }
        public SelectChoice Choice { get; set; }
        public RowData DSItem { get; set; }

        public string SelectedColor { get; set; }

        public string BgColor { get; set; }
        /// <summary>
        /// Selected elements use SelectedColor and others use BgColor; either may be null.
        /// </summary>
        public string Color
        {
            get { return this.IsSelected ? this.SelectedColor : this.BgColor; }
        }
        public string TextColor { get; set; }
        public ScreenDesignFieldSize Size { get; set; }

        public UIElementConfig Button { get; set; }
    }
}
