using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Synotec.Mobile.UI
{
    /// <summary>
    /// Text box whose characters are masked.
    /// </summary>
    public class VPasswordBox : VTextBox
    {
        const InputTypes PasswordInput = InputTypes.ClassText | InputTypes.TextVariationPassword;

        public VPasswordBox()
        {
        }

        public VPasswordBox(string name) : base(name)
        {
        }

        public override View ToNative()
        {
            var view = new EditText(GetContext())
            {
                ImeOptions = ImeAction.Next,
                InputType = PasswordInput,
            };
            Attach(view, false);
            return view;
        }

        /// <summary>
        /// The base resets the input type from InputFormat; the mask is put back after it.
        /// </summary>
        public override bool SetNativeProperty(string propertyName = "")
        {
            var handled = base.SetNativeProperty(propertyName);
            if (!IgnoreNativeCalls && NativeView is EditText view &&
                propertyName is nameof(InputFormat) or nameof(DisablePredictiveSpelling))
                view.InputType = PasswordInput;
            return handled;
        }
    }
}
