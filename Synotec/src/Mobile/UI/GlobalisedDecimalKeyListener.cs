/*
 * Restricts Android key input to the ten digits, optionally a minus sign, and both comma and
 * period as decimal marks, so either style of separator can be typed. Every constructor ends in
 * Initialise, which records the two flags and builds the accepted-character array that
 * GetAcceptedChars hands back to the base listener. InputType turns the same flags into the soft
 * keyboard's numeric input class.
 */
using System.Collections.Generic;
using System.Linq;
using Android;
using Android.Text;
using Android.Text.Method;
using Java.Lang;
using Math = System.Math;

namespace Synotec.Mobile.UI
{
    public class GlobalisedDecimalKeyListener :
        NumberKeyListener
    {
        private static char[] CHARACTERS =
            new char[]
            {
                '0',
                '1',
                '2',
                '3',
                '4',
                '5',
                '6',
                '7',
                '8',
                '9'
            };
        private const int SIGN = 1;
        private const int DECIMAL = 2;

        private char[] _mAccepted;

        private bool _mSign;
        private bool _mDecimal;

        protected override char[] GetAcceptedChars()
        {
            return _mAccepted;
        }

        public GlobalisedDecimalKeyListener() : this(true, true)
        {
        }

        /// <summary>
        /// Called by the Android binding layer when it wraps an existing Java object; it enables
        /// sign and decimal input, as the parameterless constructor does.
        /// </summary>
        public GlobalisedDecimalKeyListener(nint javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Initialise(true, true);
        }

        public GlobalisedDecimalKeyListener(bool sign, bool dec)
        {
            Initialise(sign, dec);
        }

        private void Initialise(bool sign, bool dec)
        {
            _mSign = sign;
            _mDecimal = dec;

            // Starts from a copy of the digit table, so the shared static array is never modified.
            List<char> accepted = CHARACTERS.ToList();
            if (sign)
                accepted.Add('-');
            if (dec)
            {
                // Both separators are accepted whatever the culture; e.g. sign false and dec true
                // gives the ten digits plus ',' and '.', twelve characters.
                accepted.Add(',');
                accepted.Add('.');
            }
            _mAccepted = accepted.ToArray();
        }

        /// <summary>
        /// Mirrors Initialise, so with the defaults the keyboard class is ClassNumber combined with
        /// NumberFlagSigned and NumberFlagDecimal.
        /// </summary>
        public override InputTypes InputType
        {
            get
            {
                var contentType = InputTypes.ClassNumber;
                if (_mSign)
                    contentType |= InputTypes.NumberFlagSigned;
                if (_mDecimal)
                    contentType |= InputTypes.NumberFlagDecimal;
                return contentType;
            }
        }
    }
}
