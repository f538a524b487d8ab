/*
 * Holds the shared numeric codes for data types, controls and form navigation events, along with
 * jump targets, repeat-count names and appearance keywords. The DataType and XFormControlType
 * enums and the WidgetType constants are built on the same numbers, so a value can be converted
 * between them by casting.
 */
namespace NRosa.Core.Model
{
    /// <summary>
    /// JavaRosa's numbers for data types, controls and navigation events, plus Synotec's own
    /// control and data types.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The DataType enum mirrors these numbers one for one, from Null = 0 to BarcodeScan = 14.
        /// </summary>
        public const int DATATYPE_NULL = 0, DATATYPE_TEXT = 1, DATATYPE_INT = 2, DATATYPE_DECIMAL = 3, DATATYPE_DATE = 4,
            DATATYPE_TIME = 5, DATATYPE_DATETIME = 6, DATATYPE_CHOICE = 7, DATATYPE_CHOICE_LIST = 8, DATATYPE_BOOLEAN = 9,
            DATATYPE_GEOPOINT = 10, DATATYPE_BARCODE = 11, DATATYPE_BINARY = 12, DATATYPE_LONG = 13,
            DATATYPE_BARCODESCAN = 14;
        /// <summary>
        /// File capture and file choose both have the value 15.
        /// </summary>
        public const int CONTROL_UNTYPED = -1, CONTROL_INPUT = 1, CONTROL_SELECT_ONE = 2, CONTROL_SELECT_MULTI = 3,
            CONTROL_TEXTAREA = 4, CONTROL_SECRET = 5, CONTROL_RANGE = 6, CONTROL_UPLOAD = 7, CONTROL_SUBMIT = 8,
            CONTROL_TRIGGER = 9, CONTROL_IMAGE_CHOOSE = 10, CONTROL_LABEL = 11, CONTROL_AUDIO_CAPTURE = 12,
            CONTROL_VIDEO_CAPTURE = 13, CONTROL_FILE_CAPTURE = 15, CONTROL_FILE_CHOOSE = 15,
            CONTROL_GROUP = 20;
        /// <summary>
        /// Every event code apart from the beginning of the form is a distinct power of two.
        /// </summary>
        public const int EVENT_BEGINNING_OF_FORM = 0, EVENT_END_OF_FORM = 1, EVENT_PROMPT_NEW_REPEAT = 2, EVENT_QUESTION = 4,
            EVENT_GROUP = 8, EVENT_REPEAT = 16, EVENT_REPEAT_JUNCTURE = 32;
        /// <summary>
        /// The jump names are wrapped in colons.
        /// </summary>
        public const string JUMP_START = ":start:", JUMP_END = ":end:", JUMP_NEXT = ":next:", JUMP_PREV = ":prev:",
            JUMP_REPEAT_NEW = ":repnew:", JUMP_REPEAT_NEXT = ":repnext:", JUMP_REPEAT_PREV = ":repprev:";
        public const string REPEAT_MIN = "repeatMin", REPEAT_MAX = "repeatMax";
        public const string APPEARANCE_ACTION = "action", APPEARANCE_DATASOURCE = "datasource", APPEARANCE_GALLERY = "gallery",
            APPEARANCE_INLINE = "inline", APPEARANCE_NFC = "nfc", APPEARANCE_NUMBERS = "numbers", APPEARANCE_OCR = "ocr",
            APPEARANCE_REST = "rest", APPEARANCE_SIGNATURE = "signature", APPEARANCE_SKETCH = "sketch", APPEARANCE_STEP = "step",
            APPEARANCE_TABLE = "table", APPEARANCE_FIELD_LIST = "field-list";

        /// <summary>
        /// Each member takes its number from a CONTROL_ constant, so casting between the enum and
        /// the int keeps the value.
        /// </summary>
        public enum XFormControlType { Input = CONTROL_INPUT, Select1 = CONTROL_SELECT_ONE, Select = CONTROL_SELECT_MULTI, Range = CONTROL_RANGE }
    }

    /// <summary>Data type of a bind; the numbers equal Constants.DATATYPE_*.</summary>
    public enum DataType { Null = 0, Text = 1, Integer = 2, Decimal = 3, Date = 4, Time = 5, DateTime = 6, Choice = 7, ChoiceList = 8, Boolean = 9, GeoPoint = 10, Barcode = 11, Binary = 12, Long = 13, BarcodeScan = 14 }

    /// <summary>Control types as FormPR chooses widgets; equal to the control types the parser assigns.</summary>
    public static class WidgetType
    {
        public const int Text = Constants.CONTROL_INPUT;
        public const int SelectOne = Constants.CONTROL_SELECT_ONE;
        public const int SelectMultiple = Constants.CONTROL_SELECT_MULTI;
        public const int Image = Constants.CONTROL_IMAGE_CHOOSE;
        public const int Audio = Constants.CONTROL_AUDIO_CAPTURE;
        public const int Video = Constants.CONTROL_VIDEO_CAPTURE;
        /// <summary>
        /// Button takes the file-choose code, which is 15.
        /// </summary>
        public const int Button = Constants.CONTROL_FILE_CHOOSE;
        public const int Section = Constants.CONTROL_GROUP;
    }
}
