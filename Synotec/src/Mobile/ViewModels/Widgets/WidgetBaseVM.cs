using System;

namespace Synotec.Mobile.ViewModels.Widgets
{
    /// <summary>
    /// Represent a common view model for all Form widgets
    /// </summary>
    /// <typeparam name="M">The type of the FormField represented</typeparam>
    /// <typeparam name="P">The ViewModel type of the parenet</typeparam>
    public abstract class WidgetBaseVM<M,P>:ViewModelBase<M>,IDisposable,IWidgetViewModel where M : class, new() where P:class,IViewModel
    {
        /// <summary>
        /// Initializes the widget
        /// </summary>
        /// <param name="model">The underlying model represented</param>
        /// <param name="parent">Parent</param>
        public WidgetBaseVM(M model, P parent)
        {
            Model = model;
            ParentVM = parent;
            // New widgets start visible, editable and valid until their rules say otherwise.
            IsVisible = true;
            IsReadOnly = false;
            IsValid = true;
        }

        /// <summary>
        /// The current view model doas not have any parameters to initialise
        /// This method is not supported by this view model
        /// </summary>
        public override void Initialise(params object[] parameters)
        {
            // Widgets get their state through the constructor, so calling Initialise always
            // throws.
            throw new NotSupportedException();
        }

        public P ParentVM { get; protected set; }

        /// <summary>
        /// Indicates if the widget is visible and shoud be rendered
        /// </summary>
        public virtual bool IsVisible { get; set; }

        /// <summary>
        /// Indicates if this widget is readonly
        /// </summary>
        public virtual bool IsReadOnly { get; set; }

        /// <summary>
        /// Indicates if the widget has valid input and can be save
        /// </summary>
        public bool IsValid { get; set; }

        public override void Dispose()
        {
            Model = default(M);
            ParentVM = default(P);
            // Listeners receive a "Dispose" property change before the base class disposes, and
            // Model and ParentVM are already cleared by then.
            RaisePropertyChanged("Dispose");
            base.Dispose();
        }
    }
}
