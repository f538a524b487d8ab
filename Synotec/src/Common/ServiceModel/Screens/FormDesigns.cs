using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack.Text;

namespace Synotec.Common.ServiceModel.Screens
{
    /// <summary>
    /// An individual design entry
    /// </summary>
    [DataContract]
    public class FormDesignControl : ScreenDesignControlBase
    {
        /// <summary>
        /// Simply set a temporary random generated value
        /// </summary>
        public FormDesignControl()
        {
            // Every new control starts with this fixed name and the inputText type, so a control
            // that is never configured still has a name and a type when serialized. Controls built
            // with this constructor all share the same name until a caller sets its own.
            Name = "untitled1";
            //// Default screen type = input text
            Type = FormDesignControlType.inputText;
        }
        /// <summary>
        /// An optional override so default properties are available (most used over server API calls)
        /// </summary>
        /// <param name="populateDefaults">True to populate defaults (defaults to false or plain constructor call)</param>
        public FormDesignControl(bool populateDefaults)
            : this()
        {
            // When false, this constructor does nothing beyond the parameterless one, so Label,
            // LabelStyle, Hint, HintStyle, InvalidText and PlaceHolder all stay null.
            if (!populateDefaults)
                return;

            // This is a generic class that will honor all platforms, so we need to specifiy some basic defaults for properties that will be used on
            // initial JSON web controller pull down requests.
            this.Label = new ScreenDesignTranslationText("Sample Field Text", true);
            // This is a style object with the type's own defaults, so a caller that reads
            // LabelStyle gets an object instead of null.
            this.LabelStyle = new ScreenDesignFontStyle();
            // The collection initializer adds a single "eng" entry with an empty value. The hint
            // therefore exists and has an English slot, but shows no text.
            this.Hint = new ScreenDesignTranslationText { { "eng", string.Empty } };
            // The hint is italic and gray (#777777) by default, which sets it apart from the
            // label.
            this.HintStyle = new ScreenDesignFontStyle() { Decor = ScreenDesignFontDecor.Italic, Color = "#777777" };
            // The same single empty "eng" entry as the hint, so the invalid text exists but shows
            // nothing until a designer fills it in.
            this.InvalidText = new ScreenDesignTranslationText { { "eng", string.Empty } };
            // The placeholder gets the same empty "eng" entry as the hint and invalid text.
            this.PlaceHolder = new ScreenDesignTranslationText { { "eng", string.Empty } };
        }

        #region master

        /// <summary>
        /// Gets the type of this control
        /// <para>Example: 'type:text'</para>
        /// </summary>
        [DataMember(Name = @"type")]
        public FormDesignControlType Type { get; set; }
        /// <summary>
        /// Gets the name of this control
        /// </summary>
        [DataMember(Name = @"name")]
        public string Name { get; set; }
        /// <summary>
        /// Gets the label text of this control
        /// <para>Example: 'label:'Label'</para>
        /// </summary>
        [DataMember(Name = @"label")]
        public ScreenDesignTranslationText Label { get; set; }
        /// <summary>
        /// The optional style of the label font for this control
        /// </summary>
        [DataMember(Name = @"labelStyle")]
        public ScreenDesignFontStyle LabelStyle { get; set; }
        /// <summary>
        /// Gets the hint (grayed out field entry placeholder) of this control
        /// <para>Example: 'hint:'Hint</para>
        /// </summary>
        [DataMember(Name = @"hint")]
        public ScreenDesignTranslationText Hint { get; set; }
        /// <summary>
        /// The optional style of the hint font for this control
        /// </summary>
        [DataMember(Name = @"hintStyle")]
        public ScreenDesignFontStyle HintStyle { get; set; }
        /// <summary>
        /// An optional top right help comment, if specified, this will display as a link above the field
        /// </summary>
        [DataMember(Name = @"comment")]
        public string Comment { get; set; }
        /// <summary>
        /// The optional placeholder text when this control is blank and ready for input
        /// </summary>
        [DataMember(Name = @"placeholder")]
        public ScreenDesignTranslationText PlaceHolder { get; set; }
        /// <summary>
        /// True to use the control caption (defaults to false, or using LABEL)
        /// <para>Example: 'caption:(bool):Text to use next to the controls slider</para>
        /// </summary>
        [DataMember(Name = @"useCaption")]
        public bool? UseCaption { get; set; }
        /// <summary>
        /// Optional control caption (if UseCaption is true, it will use this instead of LABEL)
        /// <para>Example: 'caption:(text):Text to use next to the controls slider</para>
        /// </summary>
        [DataMember(Name = @"captionDataName")]
        public string CaptionDataName { get; set; }
        /// <summary>
        /// Control Background is optional and can either be a hex color deskribed as '#XXXXXX, I# or S# so colors in hex and or will pull from system in iOS and Android... Example I2 is iOS system color #2 and A2 is Android System Color #2'
        /// </summary>
        [DataMember(Name = @"bgColor")]
        public string BgColor { get; set; }
        /// <summary>
        /// Optionally set to 'block' for the attribute block placement (defaults to blank) or not block layout can be 'inline' placement
        /// </summary>
        [DataMember(Name = @"layout")]
        public string Layout { get; set; }
        /// <summary>
        /// True to set this field as required, all required fields need to be entered prior to save
        /// </summary>
        [DataMember(Name = @"required")]
        public bool Required { get; set; }
        /// <summary>
        /// Executes the svyExpV2 string expression to calculate is this field is required or not. Pass empty string to not eval/store (if required attribute set, will trigger required, otherwise, the requiredCondition attribute will be given preference over the required bool attribute)
        /// </summary>
        [DataMember(Name = @"requiredCondition")]
        public string RequiredCondition { get; set; }
        /// <summary>
        /// True to make this element ready only. The control will display however, it cannot be edited.
        /// </summary>
        [DataMember(Name = @"readOnly")]
        public bool ReadOnly { get; set; }
        /// <summary>
        /// Executes the svyExpV2 string expression to calculate is this field is readonly or not. Pass empty string to not eval/store (if ReadOnly attribute set, will trigger read only, otherwise, the readOnlyCondition attribute will be given preference over the readonly bool attribute)
        /// </summary>
        [DataMember(Name = @"readOnlyCondition")]
        public string ReadOnlyCondition { get; set; }
        /// <summary>
        /// By default, certain fields when viewing in results that are editable will have a pencil appear down in what appears an empty clickable blank space, this will basically allow to edit in place - in value column. If you do not wish this, set this element to false to have the editing icon not display.  password and memo fields are excluded (since we don't have editor handling for them anyway, but someday for memo fields and password we should)
        /// </summary>
        [DataMember(Name = @"enableInlineEdit")]
        public bool EnableInlineEdit { get; set; }
        /// <summary>
        /// Default value for this control (can be valid expression)
        /// </summary>
        [DataMember(Name = @"defaultValue")]
        public string DefaultValue { get; set; }
        /// <summary>
        /// Hint to display when invalid
        /// </summary>
        [DataMember(Name = @"invalidText")]
        public ScreenDesignTranslationText InvalidText { get; set; }
        /// <summary>
        /// A validation eval expression that if evals to true we allow. The expression cannot be empty otherwise this is skipped
        /// </summary>
        [DataMember(Name = @"relevance")]
        public string Relevance { get; set; }
        /// <summary>
        /// Always recalc value (can be valid expression... But be careful. Trying to assign value to a field in calulcated will through error. So you can only have one calculate 'trigger' per place and then share that datadef)
        /// </summary>
        [DataMember(Name = @"calculate")]
        public string Calculate { get; set; }
        /// <summary>
        /// A path to look for the listitem to bind to (example params.selectedListitem)
        /// </summary>
        [DataMember(Name = @"listBind")]
        public string ListBind { get; set; }
        /// <summary>
        /// A path to look for the root SvyRootModel to bind to (example params.selectedRoot)
        /// </summary>
        [DataMember(Name = @"globalBind")]
        public string GlobalBind { get; set; }
        /// <summary>
        /// This element will be excluded from the data.svy generated page
        /// </summary>
        [DataMember(Name = @"excludeFromDataPage")]
        public bool? ExcludeFromDataPage { get; set; }
        /// <summary>
        /// Validation regex to retstrict what can be entered in a field
        /// </summary>
        [DataMember(Name = @"constraint")]
        public string Constraint { get; set; }
        /// <summary>
        /// True indicates this field has personally identifiable information or other private data
        /// </summary>
        [DataMember(Name = @"isPersonalData")]
        public bool? IsPersonalData { get; set; }
        /// <summary>
        /// Deprecated, We have to keep this indefinitely for back-compat with old screen designs that have this set to true.
        /// </summary>
        [Obsolete("Deprecated, We have to keep this indefinitely for back-compat with old screen designs that have this set to true.")]
        [DataMember(Name = @"disableNav")]
        public bool? DisableNav { get; set; }
        /// <summary>
        /// When using required attribute, set this to true when you have a field that might be tmporarily required, but we need the ability to back out of it
        /// </summary>
        [DataMember(Name = @"ignoreReqChecks")]
        public bool? IgnoreRequiredChecks { get; set; }
        /// <summary>
        /// True to disable no save confirmation when backing out of a screen
        /// </summary>
        [DataMember(Name = @"disableNoSaveConfirm")]
        public bool DisableNoSaveConfirm { get; set; }
        /// <summary>
        /// Page tab that affects visibility of content on screen. If not specified it defaults to true, but you must declare explicitly on one Page Tab.
        /// </summary>
        [DataMember(Name = @"pageTabEnabled")]
        public bool? PageTabEnabled { get; set; }
        /// <summary>
        /// Page tab font and optional colors (color used if tabBg not specified). When in page tab mode these are used to style the specified tabs. May not be specified, but using in page tab mode then styles may not be respected. Font size can be specified for style. However, on each tab the size will try to render in as much space as possible, so for best results, only specify if you know what you are doing. Color is the text color on the tab. Decor can be normal, italic, bold, bold-italic, strike, underline and strike-underline. Use the highlight color for background if you need custom text and background colors.
        /// </summary>
        [DataMember(Name = @"pageTabStyle")]
        public ScreenDesignFontStyle PageTabStyle { get; set; }
        /// <summary>
        /// Page tab background color (will override whatever is in Style.Highlight)
        /// </summary>
        [DataMember(Name = @"pageTabBg")]
        public string PageTabBg { get; set; }
        /// <summary>
        /// Page tab background active highlight color (will override whatever is in Style.Highlight)
        /// </summary>
        [DataMember(Name = @"pageTabSelBg")]
        public string PageTabSelBg { get; set; }
        /// <summary>
        /// The optional size to force resize image to (256x256) defaults to blank which is 512x512 (max).
        /// </summary>
        [DataMember(Name = @"imgResizeTo")]
        public string ImageResizeTo { get; set; }

        #endregion

        #region element types

        /// <summary>
        /// This is used for specific controls depending on type declared
        /// </summary>
        [DataMember(Name = @"format")]
        public string Format { get; set; }
        /// <summary>
        /// The numlines element - Example: ("6")
        /// </summary>
        [DataMember(Name = @"numlines")]
        public string NumLines { get; set; }
        /// <summary>
        /// Optional length allowed if 'isEnabled' is true
        /// </summary>
        [DataMember(Name = @"length")]
        public FormDesignRange Length { get; set; }
        /// <summary>
        /// True to disable spelling (prevents showing suggested words in text field while typing)
        /// </summary>
        [DataMember(Name = @"disablePredictiveSpelling")]
        public bool? DisablePredictiveSpelling { get; set; }
        /// <summary>
        /// This can be either 'optical', 'qrCode' or 'gs1' and mute matched in the barcodeFormats. It dicates which rendering algorithm is used to generate a barcode or QR, default is 'optical'. For speed/performance, recommend recalc be used with types other than 'optical'
        /// </summary>
        [DataMember(Name = @"kind")]
        public string Kind { get; set; }
        /// <summary>
        /// When kind is map, this will optionally specify the style of the map. Examples are 'roadmap', 'satillite', 'terrain'
        /// </summary>
        [DataMember(Name = @"mapTileSourceUrl")]
        public string MapTileSourceUrl { get; set; }
        /// <summary>
        /// Optional file name to save scanned image to (when not blank). The default value is {uniqueName}.{fileExt}
        /// </summary>
        [DataMember(Name = @"fileName")]
        public string FileName { get; set; }
        /// <summary>
        /// True to enable force overwrite (when true, no confirmation on overwrite performed, but continues seamlessly)
        /// </summary>
        [DataMember(Name = @"forceOverwrite")]
        public bool? ForceOverwrite { get; set; }
        /// <summary>
        /// The optional other named control to pull file name from, Example how to assemble: {control.Value = 'hello.jpg'} + {driverElement.Value} = 'hello-1234.jpg'. Default is nothing, file name used as is. Also, GPS gets appended if enabled in more.
        /// </summary>
        [DataMember(Name = @"precision")]
        public string Precision { get; set; }
        /// <summary>
        /// The filesize of max upload allowed for a control in bytes (500kb = 512000, 1m = 1048576, 2m = 2097152)
        /// </summary>
        [DataMember(Name = @"filesize")]
        public string FileSize { get; set; }
        /// <summary>
        /// True to restrict to only taking pictures instead of access to live camera (typically, more pictures per control can be obtained in this mode - also, the resulting picture is recorded into your picture roll). Note, that this mode is turned off in built from source debugger.
        /// </summary>
        [DataMember(Name = @"forceCapture")]
        public bool? ForceCapture { get; set; }
        /// <summary>
        /// Optional URL to plot the latitude and longitude values when present from a stored fld.ext value. Example is 'http://maps.google.com/?q={DataValue}' - where {Value} gets replaced by lat,long from fld. Defaults to nothing/not used if blank. Example for arcgis server would be http://[myarlgisserver]/default.htm?view=map&center_x={DataValue}&center_y={DataValue}&scale=25000
        /// </summary>
        [DataMember(Name = @"targetUrl")]
        public string TargetUrl { get; set; }
        /// <summary>
        /// Image picker in image input mode when selected from a device pops up a screen to either select an image from your picture roll or to take a fresh picture, GallerySave indicates if a fresh picture is to be saved in your personal gallery (defaults to true, even if null or not found)
        /// </summary>
        [DataMember(Name = @"gallerySave")]
        public bool? GallerySave { get; set; }
        /// <summary>
        /// Image picker in image input mode when selected from a device, allows for crop
        /// </summary>
        [DataMember(Name = @"allowImageCrop")]
        public bool? AllowImageCrop { get; set; }     
        /// <summary>
        /// Set to dictate if latitude/longitude are to be overlayed (burned into) the image. When recorded or after selection, a separate fld.ext, {name}.GEO record is inserted
        /// </summary>
        [DataMember(Name = @"includeGeo")]
        public bool? IncludeGeo { get; set; }

        /// <summary>
        /// The watermark when picture captured
        /// </summary>
        [DataMember(Name = @"watermarkBgColor")]
        public string WatermarkBgColor { get; set; }
        /// <summary>
        /// The font used to overlay over an image
        /// </summary>
        [DataMember(Name = @"watermarkStyle")]
        public ScreenDesignFontStyle WatermarkStyle { get; set; }
        /// <summary>
        /// True to draw a black outline/shadow around watermark to improve readability across various backgrounds
        /// </summary>
        [DataMember(Name = @"enableWatermarkStrokeOutline")]
        public bool? EnableWatermarkStrokeOutline { get; set; }
        /// <summary>
        /// Used alongside WaterMarkBgColor. When specified, it will draw watermark text in specified alignment within a WaterMarkBgColor rectangle.
        /// </summary>
        [DataMember(Name = @"watermarkAlignment")]
        public ScreenDesignAlignment? WatermarkAlignment { get; set; }
        /// <summary>
        /// When kind is date/time. This can be: 'time' OR 'date'. If blank, defaults to 'date'
        /// </summary>
        [DataMember(Name = @"displayKind")]
        public string DisplayKind { get; set; }
        /// <summary>
        /// AFAIT: Can be used in dateTime dialogs to indicate time interval to chop at
        /// </summary>
        [DataMember(Name = @"minuteInterval")]
        public int? MinuteInterval { get; set; }
        /// <summary>
        /// When kind is dateTime. Optional date or time range to restrict help for A) Date Min/Max allowed, B) Hour and Minute Min/Max allowed
        /// </summary>
        [DataMember(Name = @"range")]
        public FormDesignRange Range { get; set; }
        /// <summary>
        /// When kind is ('geo'), this is the desired accuracy of the location. The options are 'fine', 'constrained' and 'greatest'. defaults to 'constrained' when value null
        /// </summary>
        [DataMember(Name = @"accuracy")]
        public string Accuracy { get; set; }
        /// <summary>
        /// True to show a map or image of the taken geo (false just shows text, useUsaps = true shows image if ever recorded)
        /// </summary>
        [DataMember(Name = @"usemaps")]
        public bool? UseMaps { get; set; }
        /// <summary>
        /// True to allow entering an address or assist with finding an accurate geo coordinate by typing your address rather than getting current location (only when type = 'Geo')
        /// </summary>
        [DataMember(Name = @"addressEnabled")]
        public bool? AddressEnabled { get; set; }
        /// <summary>
        /// True to hide address when using addressEnabled - defaults to false
        /// </summary>
        [DataMember(Name = @"hideAddress")]
        public bool? HideAddress { get; set; }
        /// <summary>
        /// True to use fast GEO acquisition internally on Android/communication (defaults to false or null)
        /// </summary>
        [DataMember(Name = @"fastAcquisition")]
        public bool? FastAcquisition { get; set; }
        /// <summary>
        /// When dataSource (select control). Specifies a form name to look into for possible field/SQL approach. The SQL must have two columns, Value and Label. It will be executed locally on each device and the results stored in a temporary in memory table 'dsimp3{HASH}.{ControlName}', Can be a JSON object with request to choicesFrom pass to the server - structured as follows: [form.GetChoices]" class="dsfld-wsb" value="Does not contact the server.[/form.GetChoices]
        /// </summary>
        [DataMember(Name = @"choicesFrom")]
        public string ChoicesFrom { get; set; }
        /// <summary>
        /// When dataSource (select control). True to specify this as mutli select, false (defaults to false = single box) otherwise
        /// </summary>
        [DataMember(Name = @"isMultiSelect")]
        public bool? IsMultiSelect { get; set; }
        /// <summary>
        /// When dataSource (select control). Display style is 'select' (defaults to when no value specified) or 'expand'.
        /// </summary>
        [DataMember(Name = @"displayStyle")]
        public string DisplayStyle { get; set; }
        /// <summary>
        /// When _not_ using dataSource and not choicesFrom (so a static selection), this is an array of values and labels to show. Also used in multiselect.  a checkbox. Example is <options><option val="TRUE" text="Stands in the front of the room on"/><option val="TRUE" text="Stands in the front of the room on"/></options>
        /// </summary>
        [DataMember(Name = @"options")]
        public FormDesignChoiceStaticOptions Options { get; set; }
        /// <summary>
        /// When _not_ using options and and _not_ using choicesFrom, this is a dataSource. Example is <dataSource><from>SELECT * FROM cases</from><value>Id</value><label>SomeField</label></dataSource>
        /// </summary>
        [DataMember(Name = @"dataSource")]
        public FormDesignChoicesDataSource DataSource { get; set; }
        /// <summary>
        /// Renders look and feel differently if specified. In listitem, defaults to list (using tagList on Forms). Used when in isMultiSelect (displaystyle = select) or in when listitem. In templates/subscriptions is parsed to specify dataSets with possible multiple connections, dataselect, SubscriptionTemplates
        /// </summary>
        [DataMember(Name = @"optionColors")]
        public FormDesignMultiColors OptionColors { get; set; }
        /// <summary>
        /// (experimental) Render is a little differently if specified, when used, for isMultiSelect (displaystyle = select) or in when listitem is 'tagList'.
        /// </summary>
        [DataMember(Name = @"optionBg")]
        public string OptionBg { get; set; }
        /// <summary>
        /// If AutoComplete is true, character limit before querying: Default is 3
        /// </summary>
        [DataMember(Name = @"acThreshold")]
        public string AutoCompleteThreshold { get; set; }
        /// <summary>
        /// When display style or hint not supported, this is a regular expression (a. means one char in a regular expression) where Example '%a.1%a,' where any dataSet values that start in a and have a 1 in second character plus a comma, routes show ('a' or 'NA' for INV table would qualify)
        /// </summary>
        [DataMember(Name = @"acRegex")]
        public string AutoCompleteRegex { get; set; }
        /// <summary>
        /// When dataSource (select control). Specified on subscription specific screens, specifies a screen to inspect and replace this control with at runtime. Specified on subscribed screens, or anywhere. Indicates a row limit of values to query to build this picker. When blank, alwaysUse LIMIT 1000 unless explicty provided by user. This argument allows end-user to 'force' a higher limit to build and render allowed drop list.
        /// </summary>
        [DataMember(Name = @"dsRowLimit")]
        public string DataSourceRowLimit { get; set; }
        /// <summary>
        /// False by default and hides the barcode button even on type = gs1 or barcode, define for kind = 'gs1' or 'barcode' the allowed formats this rule runs on, some formats are in development and incomplete. Future: Use 'hints' to indicate different layouts are in development. Also, code128 is called with code128 = CODE_128. Example= 'code128' lets code128 through on scanners, formats:['code128', 'PDF417', 'UPC13', 'UPC8', 'QRCODE', 'EAN13', 'EAN8', 'ITF', 'Aztec', 'DataMatrix', 'GS1-128', null]. Example: 'code128' lets code128 through on scanners - without it's AppHarbor supported decoder.
        /// </summary>
        [DataMember(Name = @"canBarcode")]
        public bool? CanBarcode { get; set; }
        /// <summary>
        /// In a 'select' mode from a control, when set to true (default), select control attempts to select the one choice only typically the 'first child' of the DS and gets and sets its value accordingly. When set to false, the client always requests select level.
        /// </summary>
        [DataMember(Name = @"autoSelectSingle")]
        public bool? AutoSelectSingle { get; set; }
        /// <summary>
        /// In a 'select' mode from a control, when set to false (default), nested structures with a mix of child and parent and losts of nesting and the goal of the option select is to restrict decendent choices to child values, if this is true, the first parent value selected will be used and collapsable tree structure UI clinetside (see load.svy in quickstart) otherwise by default (or false), you are required to complete at least a child nested selection - so all nested 'up to' parents are automatically added.
        /// </summary>
        [DataMember(Name = @"collapse")]
        public bool? Collapse { get; set; }
        /// <summary>
        /// False to hide the default when value above a selection choice. If not specified, defaults to true and root value displays
        /// </summary>
        [DataMember(Name = @"alwaysShowDefault")]
        public bool? AlwaysShowDefault { get; set; }
        /// <summary>
        /// when type = 'signature' this renders the control to indicate signature may be drawn in this control or better stated that the signature may be collected (it is still saved locally on you device and requires an upload to store the signature with the parent above it [so after selecting signature control, select upload])
        /// </summary>
        [DataMember(Name = @"signature")]
        public bool? Signature { get; set; }
        /// <summary>
        /// When type = 'date' and kind = 'dateTime' dictate timestamp will not be executed
        /// </summary>
        [DataMember(Name = @"contactless")]
        public bool? ContactlessSignature { get; set; }

        /// <summary>
        /// The signature color (hex color) when drawing the signature. Defaults to black
        /// </summary>
        [DataMember(Name = @"signatureColor")]
        public string SignatureColor { get; set; }
        /// <summary>
        /// When using triggers type = 'load' target = '/data.svy' this attirbute allows binding of next servers, first-formOnly, second-serverOnline, rightTriangle-serverOffline, thrid-serverOnlineWithFallback
        /// </summary>
        [DataMember(Name = @"next")]
        public string Next { get; set; }

        /// <summary>
        /// Some triggers over JSON, need to target a server -for controls, the server as configured (if blank), value is 'ds_in' or essentially datasource
        /// </summary>
        [DataMember(Name = @"target")]
        public string Target { get; set; }

        /// <summary>
        /// TaskTemplate, IsOverride and Days belong to the first trigger set, along with Next,
        /// Target and the CompleteAt, Reassign, Info and Icon members around them. The fields
        /// suffixed 1 and 2 repeat the same set. The JSON key in each DataMember is the name on the
        /// wire, so changing it stops old designs from binding to this property.
        /// </summary>
        [DataMember(Name = @"taskTemplate")]
        public string TaskTemplate { get; set; }

        /// <summary>
        /// This value is nullable, so an absent key deserializes to null instead of false. Code
        /// that reads it can tell "not set" apart from an explicit false.
        /// </summary>
        [DataMember(Name = @"isOverride")]
        public bool? IsOverride { get; set; }

        /// <summary>
        /// Dictates which days to show this field (specify dow binary array, Sunday = 1). For monthly, similar '(1, n)'. See dayPicker control help. This type + loop = repeatOnDays on _forms.
        /// </summary>
        [DataMember(Name = @"days")]
        public string Days { get; set; }

        /// <summary>
        /// To restrict when the trigger executes geo location with radius +/- to the above lan and lat
        /// </summary>
        [DataMember(Name = @"completeAt")]
        public bool? CompleteAt { get; set; }

        /// <summary>
        /// Binds to a span in onComplete
        /// </summary>
        [DataMember(Name = @"completeAtLon")]
        public string CompleteAtLon { get; set; }

        /// <summary>
        /// Binds to a span in onComplete
        /// </summary>
        [DataMember(Name = @"completeAtLat")]
        public string CompleteAtLat { get; set; }

        /// <summary>
        /// Binds to a span in onComplete
        /// </summary>
        [DataMember(Name = @"completeAtLot")]
        public string CompleteAtLot { get; set; }

        /// <summary>
        /// Binds to a span in onComplete
        /// </summary>
        [DataMember(Name = @"completeAtText")]
        public string CompleteAtText { get; set; }

        /// <summary>
        /// Binds to a span in onComplete
        /// </summary>
        [DataMember(Name = @"completeAtCountry")]
        public string CompleteAtCountry { get; set; }

        /// <summary>
        /// Binds to a span in onComplete
        /// </summary>
        [DataMember(Name = @"desc")]
        public string Desc { get; set; }

        /// <summary>
        /// For tasks and subscriptions/email and/or legacy workflow sink bindings. Can contain expression that evaluates at run time, example.. Another hourly alert event:\r\n\r\n'desc':'formulae{Message \"Record ID:\", DataValue, \"was updated\"}'
        /// </summary>
        [DataMember(Name = @"info")]
        public string Info { get; set; }

        /// <summary>
        /// Defines the icon used for this trigger_out sink and has navigation portion in alert emails at bottom like 'icon' = 'write'
        /// </summary>
        [DataMember(Name = @"icon")]
        public string Icon { get; set; }

        /// <summary>
        /// For tasks and subscriptions/email and/or legacy workflow sink bindings. 'reassign':true - Conditionally causes a reassignment to a portal user to upon execution. If used, options that must be included are 'reassignTo' (assign option - to send to specified user), 'reassignToGroup' (assign option - to send to group that this current user is in) indicating who the event should be reassigned to after it runs
        /// </summary>
        [DataMember(Name = @"reassign")]
        public bool? Reassign { get; set; }

        /// <summary>
        /// For tasks and subscriptions/email and/or legacy workflow sink bindings.  'reassignTo':'TestTest2' - Used alongside reassign specifies a user ID (email/username) to reassign or send email to
        /// </summary>
        [DataMember(Name = @"reassignTo")]
        public string ReassignTo { get; set; }

        /// <summary>
        /// For tasks and subscriptions/email and/or legacy workflow sink bindings. reassignToGroup':'TestGrp' - Used alongside reassign specifies a user group username (email/username) to reassign or send email to
        /// </summary>
        [DataMember(Name = @"reassignToGroup")]
        public string ReassignToGroup { get; set; }

        /// <summary>
        /// A second next target
        /// </summary>
        [DataMember(Name = @"next1")]
        public string Next1 { get; set; }

        /// <summary>
        /// A second target not target1
        /// </summary>
        [DataMember(Name = @"target1")]
        public string Target1 { get; set; }

        /// <summary>
        /// This belongs to the second trigger set, whose members carry the suffix 1 and mirror the
        /// unsuffixed taskTemplate. The "1" suffix is part of the wire key and must stay in step
        /// with its siblings.
        /// </summary>
        [DataMember(Name = @"taskTemplate1")]
        public string TaskTemplate1 { get; set; }

        /// <summary>
        /// This is the second set's counterpart of isOverride. Like that one it is nullable, so an
        /// absent key stays null.
        /// </summary>
        [DataMember(Name = @"isOverride1")]
        public bool? IsOverride1 { get; set; }

        /// <summary>
        /// This is the second set's counterpart of days, and it holds the same string format.
        /// </summary>
        [DataMember(Name = @"days1")]
        public string Days1 { get; set; }

        /// <summary>
        /// To restrict when the trigger executes geo location with radius +/- to the above lan and lat
        /// </summary>
        [DataMember(Name = @"completeAt1")]
        public bool? CompleteAt1 { get; set; }

        /// <summary>
        /// Binds to a span in onComplete
        /// </summary>
        [DataMember(Name = @"completeAtLon1")]
        public string CompleteAtLon1 { get; set; }

        /// <summary>
        /// Binds to a span in onComplete
        /// </summary>
        [DataMember(Name = @"completeAtLat1")]
        public string CompleteAtLat1 { get; set; }

        /// <summary>
        /// Binds to a span in onComplete
        /// </summary>
        [DataMember(Name = @"completeAtLot1")]
        public string CompleteAtLot1 { get; set; }

        /// <summary>
        /// Binds to a span in onComplete
        /// </summary>
        [DataMember(Name = @"completeAtText1")]
        public string CompleteAtText1 { get; set; }

        /// <summary>
        /// Binds to a span in onComplete
        /// </summary>
        [DataMember(Name = @"completeAtCountry1")]
        public string CompleteAtCountry1 { get; set; }

        /// <summary>
        /// Binds to a span in onComplete
        /// </summary>
        [DataMember(Name = @"desc1")]
        public string Desc1 { get; set; }

        /// <summary>
        /// For tasks and subscriptions/email and/or legacy workflow sink bindings. Can contain expression that evaluates at run time
        /// </summary>
        [DataMember(Name = @"info1")]
        public string Info1 { get; set; }

        /// <summary>
        /// Defines the icon used for this trigger_out sink and has navigation portion in alert emails at bottom like 'icon' = 'write'
        /// </summary>
        [DataMember(Name = @"icon1")]
        public string Icon1 { get; set; }

        /// <summary>
        /// For tasks and subscriptions/email and/or legacy workflow sink bindings. 'reassign':true - Conditionally causes a reassignment to a portal user to upon execution. If used, options that must be included are 'reassignTo' (assign option - to send to specified user), 'reassignToGroup' (assign option - to send to group that this current user is in) indicating who the event should be reassigned to after it runs
        /// </summary>
        [DataMember(Name = @"reassign1")]
        public bool? Reassign1 { get; set; }

        /// <summary>
        /// For tasks and subscriptions/email and/or legacy workflow sink bindings.  'reassignTo':'TestTest2' - Used alongside reassign specifies a user ID (email/username) to reassign or send email to
        /// </summary>
        [DataMember(Name = @"reassignTo1")]
        public string ReassignTo1 { get; set; }

        /// <summary>
        /// For tasks and subscriptions/email and/or legacy workflow sink bindings. reassignToGroup':'TestGrp' - Used alongside reassign specifies a user group username (email/username) to reassign or send email to
        /// </summary>
        [DataMember(Name = @"reassignToGroup1")]
        public string ReassignToGroup1 { get; set; }

        /// <summary>
        /// A third next target
        /// </summary>
        [DataMember(Name = @"next2")]
        public string Next2 { get; set; }

        /// <summary>
        /// A third target not target1
        /// </summary>
        [DataMember(Name = @"target2")]
        public string Target2 { get; set; }

        /// <summary>
        /// This belongs to the third trigger set, whose members carry the suffix 2 and mirror
        /// taskTemplate and taskTemplate1.
        /// </summary>
        [DataMember(Name = @"taskTemplate2")]
        public string TaskTemplate2 { get; set; }

        /// <summary>
        /// This is the third set's counterpart of isOverride. Like that one it is nullable, so an
        /// absent key stays null.
        /// </summary>
        [DataMember(Name = @"isOverride2")]
        public bool? IsOverride2 { get; set; }

        /// <summary>
        /// This is the third set's counterpart of days, and it holds the same string format.
        /// </summary>
        [DataMember(Name = @"days2")]
        public string Days2 { get; set; }

        /// <summary>
        /// To restrict when the trigger executes geo location with radius +/- to the above lan and lat
        /// </summary>
        [DataMember(Name = @"completeAt2")]
        public bool? CompleteAt2 { get; set; }

        /// <summary>
        /// Binds to a span in onComplete
        /// </summary>
        [DataMember(Name = @"completeAtLon2")]
        public string CompleteAtLon2 { get; set; }

        /// <summary>
        /// Binds to a span in onComplete
        /// </summary>
        [DataMember(Name = @"completeAtLat2")]
        public string CompleteAtLat2 { get; set; }

        /// <summary>
        /// Binds to a span in onComplete
        /// </summary>
        [DataMember(Name = @"completeAtLot2")]
        public string CompleteAtLot2 { get; set; }

        /// <summary>
        /// Binds to a span in onComplete
        /// </summary>
        [DataMember(Name = @"completeAtText2")]
        public string CompleteAtText2 { get; set; }

        /// <summary>
        /// Binds to a span in onComplete
        /// </summary>
        [DataMember(Name = @"completeAtCountry2")]
        public string CompleteAtCountry2 { get; set; }

        /// <summary>
        /// Binds to a span in onComplete
        /// </summary>
        [DataMember(Name = @"desc2")]
        public string Desc2 { get; set; }

        /// <summary>
        /// For tasks and subscriptions/email and/or legacy workflow sink bindings. Can contain expression that evaluates at run time
        /// </summary>
        [DataMember(Name = @"info2")]
        public string Info2 { get; set; }

        /// <summary>
        /// Defines the icon used for this trigger_out sink and has navigation portion in alert emails at bottom like 'icon' = 'write'
        /// </summary>
        [DataMember(Name = @"icon2")]
        public string Icon2 { get; set; }

        /// <summary>
        /// For tasks and subscriptions/email and/or legacy workflow sink bindings. 'reassign':true - Conditionally causes a reassignment to a portal user to upon execution. If used, options that must be included are 'reassignTo' (assign option - to send to specified user), 'reassignToGroup' (assign option - to send to group that this current user is in) indicating who the event should be reassigned to after it runs
        /// </summary>
        [DataMember(Name = @"reassign2")]
        public bool? Reassign2 { get; set; }

        /// <summary>
        /// For tasks and subscriptions/email and/or legacy workflow sink bindings.  'reassignTo':'TestTest2' - Used alongside reassign specifies a user ID (email/username) to reassign or send email to
        /// </summary>
        [DataMember(Name = @"reassignTo2")]
        public string ReassignTo2 { get; set; }

        /// <summary>
        /// For tasks and subscriptions/email and/or legacy workflow sink bindings. reassignToGroup':'TestGrp' - Used alongside reassign specifies a user group username (email/username) to reassign or send email to
        /// </summary>
        [DataMember(Name = @"reassignToGroup2")]
        public string ReassignToGroup2 { get; set; }

        /// <summary>
        /// Color of the qr code rendered
        /// </summary>
        [DataMember(Name = @"qrForeground")]
        public string QrForeground { get; set; }

        /// <summary>
        /// The background color
        /// </summary>
        [DataMember(Name = @"qrBackground")]
        public string QrBackground { get; set; }

        /// <summary>
        /// Dictates mimetype being shared via chrome android common chooser
        /// </summary>
        [DataMember(Name = @"mimeType")]
        public string MimeType { get; set; }

        /// <summary>
        /// The recordKey allows import data over key anchor in lieu of PK - defaults to PK (Id). Any updates to datadef label in child controls will mostly be obmitted when importing, so need to specify the 'Lookup' record key now binding model in instead of 'PK'... This allows receiving side lookup of the primary key or (Id field when recordKey blank or null)
        /// </summary>
        [DataMember(Name = @"recordKey")]
        public string RecordKey {get;set;}

        /// <summary>
        /// True to restrict any further updates to this, defaults to false if unspecified or pass true to lock it down
        /// </summary>
        [DataMember(Name = @"lockOnWrite")]
        public bool? LockOnWrite { get; set; }

        /// <summary>
        /// An optional evalStatement that will be executed for this element, and the resulting value passed back as a value at runtime
        /// </summary>
        [DataMember(Name = @"formulaValue")]
        public string FormulaValue { get; set; }

        /// <summary>
        /// Content based upone server with params optionally passed to it when invoking this code
        /// </summary>
        [DataMember(Name = @"templateValue")]
        public string TemplateValue { get; set; }

        /// <summary>
        /// True to allow span class span8-9 etc, to actually consume the space in a table header.
        /// </summary>
        [DataMember(Name = @"flexCols")]
        public bool? FlexCols { get; set; }

        /// <summary>
        /// The button size is 'sm' or 'xs'. The current element, always shows the button. But in selectors, the more button or 0 will start toggle buttons functioning as the primary delineator for the buttons below. When none, Defaults to using submit button (looks for fld.ext X.submit)
        /// </summary>
        [DataMember(Name = @"btn0")]
        public ScreenDesignButton Btn0 { get; set; }

        /// <summary>
        /// The button text
        /// </summary>
        [DataMember(Name = @"btnText")]
        public ScreenDesignTranslationText BtnText { get; set; }

        /// <summary>
        /// Specifies the text font size and text color, default, highlight (colored button if it has interaction result and interactionResult is showing as a button, plus use custom color), danger (red 'error' color), faded (gray) or secondary (dark gray). Like BtnText, You can also have a Hightlight color to specify the background for your buttons.
        /// </summary>
        [DataMember(Name = @"btnStyle")]
        public ScreenDesignFontStyle BtnStyle { get; set; }

        // Our screen designer has optional highlight background and custom font color and in specifying that, it overrides these utilizing the highlight[plus another option] hex color - see custom

        /// <summary>
        /// A default button color override when Btn is set. If a blank/null string is passed, it will ignore the custom color and use button default in interactionResult - set way.
        /// </summary>
        [DataMember(Name = @"btnColor")]
        public string BtnColor { get; set; }
        /// <summary>
        /// What triggers (when in overlay mode) to open a comlete the povided action.
        /// </summary>
        [DataMember(Name = @"interaction")]
        public ScreenDesignInteraction Interaction { get; set; }
        /// <summary>
        /// Works as an override to a BtnText for button in selector mode. A custom override to the most button eval element text
        /// </summary>
        [DataMember(Name = @"btnText0")]
        public ScreenDesignTranslationText BtnText0 { get; set; }
        /// <summary>
        /// Button font style and colors that applies to a number of buttons in selector painting interactions and interactionResult buckets.
        /// </summary>
        [DataMember(Name = @"btnStyle0")]
        public ScreenDesignFontStyle BtnStyle0 { get; set; }
        /// <summary>
        /// A default button color override when btn0 is set. If a blank/null string is passed, it will ignore the custom color and use button default in interactionResult - set way for things like selector buttons and toggle buttons.
        /// </summary>
        [DataMember(Name = @"btnColor0")]
        public string BtnColor0 { get; set; }
        /// <summary>
        /// True to show a selector, false to show a more button in a selector range
        /// </summary>
        [DataMember(Name = @"interaction0")]
        public ScreenDesignInteraction Interaction0 { get; set; }
        /// <summary>
        /// A custom override to the second selector range button text
        /// </summary>
        [DataMember(Name = @"btnText1")]
        public ScreenDesignTranslationText BtnText1 { get; set; }
        /// <summary>
        /// Button font style and colors that applies to a number of buttons in selector painting interactions and interactionResult buckets.
        /// </summary>
        [DataMember(Name = @"btnStyle1")]
        public ScreenDesignFontStyle BtnStyle1 { get; set; }
        /// <summary>
        /// Custom background color, plus specifies btn1, if_any, if_none, if_true
        /// </summary>
        [DataMember(Name = @"btnColor1")]
        public string BtnColor1 { get; set; }
        /// <summary>
        /// True to show a selector, false to show a more button in a selector range
        /// </summary>
        [DataMember(Name = @"interaction1")]
        public ScreenDesignInteraction Interaction1 { get; set; }
        /// <summary>
        /// A custom override to the second selector range button text
        /// </summary>
        [DataMember(Name = @"btnText2")]
        public ScreenDesignTranslationText BtnText2 { get; set; }
        /// <summary>
        /// Button font style and colors that applies to a number of buttons in selector painting interactions and interactionResult buckets.
        /// </summary>
        [DataMember(Name = @"btnStyle2")]
        public ScreenDesignFontStyle BtnStyle2 { get; set; }
        /// <summary>
        /// Custom background color, plus specifies btn2, if_more, if_none, if_false
        /// </summary>
        [DataMember(Name = @"btnColor2")]
        public string BtnColor2 { get; set; }
        /// <summary>
        /// True to show a selector, false to show a more button in a selector range
        /// </summary>
        [DataMember(Name = @"interaction2")]
        public ScreenDesignInteraction Interaction2 { get; set; }
        /// <summary>
        /// A custom override to the third selector range button text
        /// </summary>
        [DataMember(Name = @"btnText3")]
        public ScreenDesignTranslationText BtnText3 { get; set; }
        /// <summary>
        /// Button font style and colors that applies to a number of buttons in selector painting interactions and interactionResult buckets.
        /// </summary>
        [DataMember(Name = @"btnStyle3")]
        public ScreenDesignFontStyle BtnStyle3 { get; set; }
        /// <summary>
        /// Custom background color, plus specifies btn3
        /// </summary>
        [DataMember(Name = @"btnColor3")]
        public string BtnColor3 { get; set; }
        /// <summary>
        /// True to show a selector, false to show a more button in a selector range
        /// </summary>
        [DataMember(Name = @"interaction3")]
        public ScreenDesignInteraction Interaction3 { get; set; }
        /// <summary>
        /// A custom override to the fourth selector range button text
        /// </summary>
        [DataMember(Name = @"btnText4")]
        public ScreenDesignTranslationText BtnText4 { get; set; }
        /// <summary>
        /// Button font style and colors that applies to a number of buttons in selector painting interactions and interactionResult buckets.
        /// </summary>
        [DataMember(Name = @"btnStyle4")]
        public ScreenDesignFontStyle BtnStyle4 { get; set; }
        /// <summary>
        /// Custom background color, plus specifies btn4
        /// </summary>
        [DataMember(Name = @"btnColor4")]
        public string BtnColor4 { get; set; }
        /// <summary>
        /// True to show a selector, false to show a more button in a selector range
        /// </summary>
        [DataMember(Name = @"interaction4")]
        public ScreenDesignInteraction Interaction4 { get; set; }

        /// <summary>
        /// By default, the result will not render unless it contradicts the above buttons. When auto is specified and always not set, interactionResult also renders if if_none, if_any, if_more [max more btns], if_true, if_false dicatates if and when it renders
        /// </summary>
        [DataMember(Name = @"result")]
        public string InteractionResult { get; set; }
        /// <summary>
        /// If -not- specified, defaults to true if blank. Indicates if a user should see the results when we initially get loaded, or simply show the buttons and that's it (results show by default or you must toggle the editor
        /// </summary>
        [DataMember(Name = @"showResult")]
        public bool? ShowInteractionResult { get; set; }

        /// <summary>
        /// If '-not- specified, defaults to false, when  always show result is true, if null we never show the interactionResult (it's a hidden value control weas true, it always shows the interactionResult - this is designed for hidden intereactions like text, kpi icon, kpi manager, etc, in short.. Something just functional -  just needs an interaction to generate or dispatch
        /// </summary>
        [DataMember(Name = @"alwaysTrigger")]
        public bool? AlwaysTrigger { get; set; }

        /// <summary>
        /// The mediafile element to preview
        /// </summary>
        [DataMember(Name = @"mediafile")]
        public string MediaFile { get; set; }

        /// <summary>
        /// Defines default or specific behavior of image mediafile previews. (default or null) MediaFile will make the mediafile takeover entire client orientation, meaning Portrait = Image Width, but Landscape will be as wide as the device Height, This allows users to not scroll on images unless we are enabling zoom
        /// </summary>
        [DataMember(Name = @"enlargeOnPress")]
        public bool? EnlargeOnPress { get; set; }

        /// <summary>
        /// Defines optional repeat options (allow add and remove repeat binder elements, given minimum and maximum)
        /// </summary>
        [DataMember(Name = @"loop")]
        public bool? IsRepeatable { get; set; }

        /// <summary>
        /// If not specified or null, allow to edit while showing. When locked applies to the repeat delete and add buttons, if any (if not in 'loop' applies locked status to all fields in the binder)
        /// </summary>
        [DataMember(Name = @"repeatRange")]
        public FormDesignRange RepeatRange { get; set; }

        /// <summary>
        /// Defines if repeat delete addition is restricted
        /// </summary>
        [DataMember(Name = @"dontAllowRepeatDelete")]
        public bool? DontAllowRepeatDelete { get; set; }

        /// <summary>
        /// This is a deprecated field for back compat but should not get inherited in rendering or persisted (it may cause failed render)
        /// </summary>
        [DataMember(Name = @"skipValidation")]
        public bool? DeprecatedSkipValidation { get; set; }

        /// <summary>
        /// Empty validates required fields and shows, 'all' indicates validate all fields, none indicates validate no fields
        /// </summary>
        [DataMember(Name = @"validationMode")]
        public string ValidationMode { get; set; }
        /// <summary>
        /// A set of child controls
        /// </summary>
        [DataMember(Name = @"children")]
        public List<FormDesignControl> Children { get; set; }
        /// <summary>
        /// Refresh all values from the binder to the datasource.
        /// </summary>
        [DataMember(Name = @"populateFromDS")]
        public bool? PopulateFromDS { get; set; }
        /// <summary>
        /// omits this control from displaying in screens such as results (handy for toggling 'on value', fldRK or recordKey when you neither need the label or value at the time)
        /// </summary>
        [DataMember(Name = @"noDisplay")]
        public bool? NoDisplay { get; set; }
        /// <summary>
        /// omits this control from displaying in image captures
        /// </summary>
        [DataMember(Name = @"noDisplayGallery")]
        public bool? NoDisplayGallery { get; set; }
        /// <summary>
        /// Used with QR controls, displays inline as a table (very useful inside tally mode tables to display fldRK and fldLK as sample data)
        /// </summary>
        [DataMember(Name = @"displayInline")]
        public bool? DisplayInline { get; set; }
        /// <summary>
        /// On hasBarcode, if you specify array, the matching barcode tests the data for any entry of the array within it's contents (and if not empty array specified and no codes match, the barcode read is rejected/invalid). Mix and match is allowed with most terms of this search with the exception of first/last match being exclusive. If blanked out or not used/specified, all barcode contents are accepted as valid
        /// </summary>
        [DataMember(Name = @"barcodeFormats")]
        public string[] BarcodeFormats { get; set; }
        /// <summary>
        /// If not specified/blank/false, minimum length of a barcode is allowed, if set anything is accepted
        /// </summary>
        [DataMember(Name = @"barcodeMinimumLength")]
        public int? BarcodeMinimumLength { get; set; }
        /// <summary>
        /// There are 3 kinds of scanners on client ('continuousStream', 'singleShot', 'shutter'). Continuous scanners where the control feeds constant video frames to the hasBarcode algorithm and typically on/off behavior in this case. single shot = single particular still image is sent to the hasBarcode - preferred for gs1 but require imaging take as an input and a third parameter, shutter = a still object is sent but the live camera is used to capture the scan
        /// </summary>
        [DataMember(Name = @"scannerType")]
        public string ScannerType { get; set; }
        /// <summary>
        /// On GS1 you can specify 'binary' (the binary message is delivered to window.svyEvalbinEvent (typically source code of file, 'continuous' (as it comes in hand it to window.svyEvalIfcEvent)
        /// </summary>
        [DataMember(Name = @"resultMode")]
        public string ResultMode { get; set; }
        /// <summary>
        /// A comma delimited entry that vets the kinds of files that may be accepted Example 'pdf, png'. If not specified, open to all
        /// </summary>
        [DataMember(Name = @"limitFileTypes")]
        public string LimitFileTypes { get; set; }
        /// <summary>
        /// A complex network call event to REST and extract data
        /// </summary>
        [DataMember(Name = @"restRequest")]
        public ScreenDesignRESTRequest RestRequest { get; set; }
        /// <summary>
        /// Initial trigger defines when an GPS overlay should happen (to avoid always trying to paint a time-stamped, on every screen).
        /// </summary>
        [DataMember(Name = @"trigger")]
        public ScreenDesignEvent? Trigger { get; set; }

        /// <summary>
        /// Performs a GPS overlay of the plot taken (+/- 100m of specified value). Hex color - optional fill to use. This way the GPS shows location of the current position and not the location of the individual plot
        /// </summary>
        [DataMember(Name = @"overlayGeo")]
        public string OverlayGeo { get; set; }
        #endregion

        /// <summary>
        /// Walks this control and every descendant in depth-first pre-order, with each parent
        /// before its children. For a root with children A and B, where A has a child A1, the order
        /// is root, A, A1, B. The walk is lazy, so the tree is read as the caller enumerates.
        /// Changes made to Children during enumeration show up in the later part of the walk.
        /// </summary>
        public IEnumerable<FormDesignControl> GetControlsFlat()
        {
            // The control itself always comes first, even when it has no children, so the result
            // is never empty.
            yield return this;

            // A null Children list and an empty Children list both mark a leaf. The walk stops
            // here instead of failing on null.
            if (this.Children.IsNullOrEmpty())
                yield break;

            // Each nested level wraps another iterator around the one below it. Each item passes
            // through one enumerator per level of depth on its way out, so the cost grows with how
            // deep the tree is.
            foreach (FormDesignControl formDesignCell in this.Children.SelectMany(c => c.GetControlsFlat()))
                yield return formDesignCell;
        }
    }

    /// <summary>
    /// Describes options that can be specified, either inline grouped in options or referenced externally in dataSource
    /// </summary>
    [CollectionDataContract]
    public class FormDesignChoiceStaticOptions : List<FormDesignChoiceStaticOption>
    {
        /// <summary>
        /// This is the parameterless constructor that serializers need in order to create the list
        /// before they fill it. Because of CollectionDataContract, the list is written as a plain
        /// JSON array of options instead of an object.
        /// </summary>
        public FormDesignChoiceStaticOptions()
            : base()
        {
        }
    }

    /// <summary>
    /// A smallest unit in the options to render in a select box or checklist element
    /// </summary>
    [DataContract]
    public class FormDesignChoiceStaticOption
    {
        /// <summary>
        /// Value of the selection to push for processing
        /// </summary>
        [DataMember(Name = @"val")]
        public string Value { get; set; }
        /// <summary>
        /// The text to display
        /// </summary>
        [DataMember(Name = @"text")]
        public ScreenDesignTranslationText Text { get; set; }
    }

    /// <summary>
    /// This is a min/max pair that is used for Length, Range and RepeatRange. Minimum and Maximum
    /// are strings, so the same type can hold numbers, dates or times, and each user has to parse
    /// them. IsEnabled is a plain bool, so it reads as false when the key is missing.
    /// </summary>
    [DataContract]
    public class FormDesignRange
    {
        /// <summary>
        /// True when limits are enabled
        /// </summary>
        [DataMember(Name = @"isEnabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Minimum value accepted
        /// </summary>
        [DataMember(Name = @"min")]
        public string Minimum { get; set; }
        /// <summary>
        /// Maximum value accepted
        /// </summary>
        [DataMember(Name = @"max")]
        public string Maximum { get; set; }
    }

    /// <summary>
    /// These are five independent color strings under the keys color1 to color5. The slots are
    /// positional, so the number in each key fixes what the slot means, and renumbering them would
    /// change how stored designs are read.
    /// </summary>
    [DataContract]
    public class FormDesignMultiColors
    {
        /// <summary>
        /// The color of the prefix option
        /// </summary>
        [DataMember(Name = @"color1")]
        public string Color1 { get; set; }
        /// <summary>
        /// The color of the suffix option
        /// </summary>
        [DataMember(Name = @"color2")]
        public string Color2 { get; set; }
        /// <summary>
        /// The color of the alpha option
        /// </summary>
        [DataMember(Name = @"color3")]
        public string Color3 { get; set; }
        /// <summary>
        /// The color of the numeric option
        /// </summary>
        [DataMember(Name = @"color4")]
        public string Color4 { get; set; }
        /// <summary>
        /// The color of the alphanumeric option
        /// </summary>
        [DataMember(Name = @"color5")]
        public string Color5 { get; set; }
    }
}
