/*
 * Runs a callback when one chosen key is pressed down on a view.
 */
using System;
using Android.Runtime;
using Android.Views;
using Java.Lang;

namespace Synotec.Droid.Utils
{
    public class KeyListener : Java.Lang.Object, View.IOnKeyListener
    {
        System.Action _action;
        Keycode _key;
        public KeyListener(Action action, Keycode keyCode)
        {
            _action = action;
            _key = keyCode;
        }

        public bool OnKey(View v, [GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Only the key-down event of the chosen key is consumed. Its key-up and all other keys
            // return false, so they reach other handlers.
            if ((e.Action == KeyEventActions.Down) && (keyCode == _key))
            {
                _action();
                return true;
            }
            return false;
        }
    }
}
