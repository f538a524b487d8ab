using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Synotec.Mobile;
using NRosa.Core.Model;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Instance;
using NRosa.Xpath;
using NRosa.Xpath.Expr;
using NRosa.Xform.Util;
using ServiceStack.Text;
using System.Linq;

namespace Synotec.Common.Utils
{
	/// <summary>
	/// Formula helpers: swaps field and row placeholders for typed values, runs data-set functions
	/// first, and caches parsed expressions.
	/// </summary>
	public static class FormulaUtils
	{
		internal const string OPENTAG = "{{";
		internal const string CLOSETAG = "}}";
		internal const string EVALSTART = "{{(";
		internal const string EVALEND = ")}}";
		internal const string EVALSTARTSINGLE = "{(";
		internal const string EVALENDSINGLE = ")}";
		/// <summary>
		/// Greedy: in "{{a}} x {{b}}" this captures "a}} x {{b" as one name.
		/// </summary>
		internal static readonly Regex GreedyDataNameRegex = new Regex(@"\{\{(.*)\}\}", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
		/// <summary>
		/// Alternatives are ordered so "{{(" wins over "{{", and the single-brace "{(" form is
		/// tried last.
		/// </summary>
		internal static readonly Regex PlaceholderRegex = new Regex(@"\{\{\((.*)\)\}\}|\{\{(.*)\}\}|\{\((.*)\)\}", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
		/// <summary>
		/// Lazy match, so each "{{name}}" is taken on its own. A leading "!" or an EMBEDPDF body is
		/// never treated as a data name.
		/// </summary>
		internal static readonly Regex DataNameRegex = new Regex(@"\{\{([^!](?!\s*EMBEDPDF).*?)\}\}", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
		/// <summary>
		/// Group 1 holds the body of "{{( )}}" and group 2 the body of "{( )}". Callers fall back
		/// to group 2 when group 1 is empty. Bodies that mention EMBEDPDF are skipped.
		/// </summary>
		internal static readonly Regex EvalRegex = new Regex(@"\{\{\(((?!.*EMBEDPDF).*?)\)\}\}|\{\((?!.*EMBEDPDF)(.*?)\)\}", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
		internal static readonly Regex EscapeTemplateSyntaxRegex = new Regex(@"\{\*\{|\}\*\}", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
		internal static readonly Regex EmbedPdfRegex = new Regex(@"\{\{\(.*(EMBEDPDF).*\)\}\}|\{\(.*(EMBEDPDF).*\)\}", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Singleline | RegexOptions.IgnoreCase);

		public static Regex DigitPrefixRegex = new Regex(@"^(\d+)\|", RegexOptions.Compiled);
		public static Regex ColIndexRegex = new Regex(@"\[([a-zA-Z_0-9]+)\]", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// The lookbehind keeps "this[1]" and "target[1]" out, so only field names with an index
		/// such as "grid[2]" become "gridzz2".
		/// </summary>
		public static Regex DataNameColIndexRegex = new Regex(@"(?<!this|target)\[([a-zA-Z_0-9]+)\]", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		public static Regex RegexThis = new Regex(@"\{\{this\[(.*?)\]\}\}", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		public static Regex RegexTarget = new Regex(@"\{\{target\[(.*?)\]\}\}", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		public static Regex RegexThisDollar = new Regex(@"\$this\[(.*?)\]", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		public static readonly List<string> InnerArgFuncNames = new List<string> {
			"DSCOUNT",
			"DSSUM",
			"DSMAX",
			"DSMIN",
			"DSAVG",
			"DSFIRST",
			"DSLAST",
		};
		internal static readonly Regex InnerArgFuncNameRegex = new Regex(@"(DSSUM|DSCOUNT|DSMAX|DSMIN|DSAVG|DSFIRST|DSLAST)[\s]*\([\s]*\'(.+?)\'", RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// Captures the whole call up to the first ")" after the quoted name. A call whose
		/// arguments hold a nested ")" is cut short at that point.
		/// </summary>
		internal static readonly Regex DSFuncFormulaRegex = new Regex(@"((?:DSSUM|DSCOUNT|DSMAX|DSMIN|DSAVG|DSFIRST|DSLAST)\s*\(\s*\'.+?\'.*?\))", RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// Matches "zz" plus digits anywhere in a name, not only at the end.
		/// </summary>
		internal static readonly Regex InternalSuffixRegex = new Regex(@"zz([0-9]+)", RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
		internal static readonly Regex RegexThisReplaced = new Regex(@"thiszz([0-9]+)", RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
		internal static readonly Regex XPathNodeSetRegex = new Regex(@"\/data\/[a-zA-Z0-9\/_]+", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
		/// <summary>
		/// Stands in for "[n]" in data names: "grid[3]" becomes "gridzz3", matching
		/// ToInternalDataName.
		/// </summary>
		internal const string INTERNALSUFFIX = "zz";

		public const string QUOTEFMT = "'{0}'";
		public const string DOUBLEQUOTEFMT = "\"{0}\"";
		public const string DTIMEFMT = "DATE('{0}')";

		public const string THIS = "this";
		public const string TARGET = "target";
		public const string PARAM = "param";

		/// <summary>
		/// Keyed by the raw formula text. This is a plain Dictionary with no locking and no
		/// eviction, so entries build up for the life of the process.
		/// </summary>
		private static Dictionary<string, XPathExpression> _cachedExpressions = new Dictionary<string, XPathExpression>();

		/// <summary>
		/// evaluates the expression against the current form instance, decodes unicode sequences by default and caches parsed formulas unless otherwise specified
		/// </summary>
		/// <returns>The expression.</returns>
		/// <param name="context">Context.</param>
		/// <param name="expr">Expr.</param>
		/// <param name="decodeUnicode">If set to <c>true</c> decode unicode.</param>
		/// <param name="noCache">If set to <c>true</c> no cache.</param>
		/// <param name="model">Model.</param>
		public static string EvalExpression (this EvaluationContext context, string expr, bool decodeUnicode = true, bool noCache = false, FormInstance model = null)
		{
			// Blank or whitespace-only input gives an empty result and never reaches the parser.
			if (string.IsNullOrWhiteSpace (expr)) {
				return string.Empty;
			}

			XPathExpression xpath = null;
			if (!noCache && _cachedExpressions.ContainsKey (expr)) {
				xpath = _cachedExpressions [expr];
			}
			else {
				try {
					// "{{name}}" becomes the XPath variable "$name". Curly single quotes become
					// straight quotes so pasted text still parses.
					xpath = XPathParseTool.ParseXPath (expr.Replace (OPENTAG, "$").Replace (CLOSETAG, string.Empty).Replace ("‘", "'").Replace("’","'"));
					if (!noCache) {
						// The key is checked just above and added after parsing. Two callers at
						// once may both miss the cache, and then Add throws on the duplicate key.
						_cachedExpressions.Add (expr, xpath);
					}
				}
				catch {
					// Every parse error, whatever its type, is reported as this one message with
					// the formula text, and the inner error is dropped.
					throw new XPathException ("Invalid or poorly formed formula: " + expr);
				}
			}

			try {
				var str = XPathFuncExpr.ToString (xpath.Eval (model, context), true);
				if (decodeUnicode) {
					str = SharedUtils.DecodeUnicodeSequences (str);
				}
				return str;
			}
			catch (Exception e) {
				var message = "Formula failed: " + expr;
				if (e is XPathException) {
					// Only XPath errors keep their detail. Other errors are reduced to the formula
					// text.
					message += " \n" + e.Message;
				}
				throw new XPathException (message);
			}
		}

		/// <summary>
		/// evaluates the expression returning the bool result.  returns <c>System.Boolean.Default</c> if result doesn't parse as bool.
		/// </summary>
		/// <returns><c>true</c>, if the result is true, <c>false</c> otherwise.</returns>
		/// <param name="context">Context.</param>
		/// <param name="expr">Expr.</param>
		/// <param name="model">Model.</param>
		public static bool EvalExpressionBool (this EvaluationContext context, string expr, bool failSilent = false, FormInstance model = null)
		{
			try {
				bool result;
				// The return value of TryParse is ignored, so a result such as "yes" or "1" gives
				// false rather than an error.
				bool.TryParse (EvalExpression (context, expr, false, false, model), out result);
				return result;
			}
			catch (Exception e) {
				if (!failSilent) {
					throw;
				}
				// With failSilent set, failures are logged and read as false.
				AppConfig.Logger.Error ("EvalExpressionBool", e);
				return false;
			}
		}

		/// <summary>
		/// evalutes the given xpath expression in the context of the form instance relative to the given tree reference.  decodes unicode sequences by default.
		/// </summary>
		/// <returns>The expression.</returns>
		/// <param name="form">Form.</param>
		/// <param name="expr">Expr.</param>
		public static string EvalExpression (this FormDef form, string expr, TreeReference treeRef, bool decodeUnicode = true, bool noCache = false)
		{
			return new EvaluationContext (form.exprEvalContext, treeRef).EvalExpression (expr, decodeUnicode, noCache, form.Instance);
		}

		/// <summary>
		/// evaluates the expression as a bool relative to the given tree reference and returns the result;
		/// expressions that do not parse as bool return System.Boolean.Default
		/// </summary>
		/// <returns><c>true</c>, if expression bool was evaled, <c>false</c> otherwise.</returns>
		/// <param name="form">Form.</param>
		/// <param name="expr">Expr.</param>
		public static bool EvalExpressionBool (this FormDef form, string expr, TreeReference treeRef, bool failSilent = false)
		{
			return new EvaluationContext (form.exprEvalContext, treeRef).EvalExpressionBool (expr, failSilent, form.Instance);
		}

		/// <summary>
		/// evaluates any formulas in the text relative to the given tree reference and replaces datanames with their values.
		/// </summary>
		/// <returns>The text.</returns>
		/// <param name="form">Form.</param>
		/// <param name="text">Text.</param>
		public static string EvalText (this FormDef form, string text, TreeReference treeRef, FormIndex formIndex = null, bool decodeUnicode = false)
		{
			return EvalText (new EvaluationContext (form.exprEvalContext, treeRef), text, null, null, decodeUnicode, form, formIndex);
		}

		/// <summary>
		/// executes the given formula by evaluting inner parts first and then the parent formula
		/// 
		/// e.g. some_field = DSMIN('rows','age',{{EXPR}}, '_idn = {{[0]}}')
		/// 
		/// </summary>
		public static string EvalText (this EvaluationContext ec, string text, RowData row = null, List<HeaderConfig> headers = null, bool decodeUnicode = false, FormDef formDef = null, FormIndex formIndex = null)
		{
			// First pass: only eval blocks that hold a DS function are evaluated here. Other eval
			// blocks are returned as their inner text without the braces and are not evaluated.
			text = EvalRegex.Replace (text, match => {
				string matched = match.Groups [1].Value;
				if (string.IsNullOrEmpty (matched)) {
					matched = match.Groups [2].Value;
				}
				var orgValue = matched;
				if (ContainsInnerArgFuncNames (orgValue)) {
					// Each DS call is evaluated on its own and its result is put back in place,
					// before the enclosing formula sees any placeholders.
					orgValue = DSFuncFormulaRegex.Replace (orgValue, matches => {
						if (!SharedUtils.HasValue (matches.Groups [1].Value)) {
							return string.Empty;
						}
						return ec.EvalExpression (matches.Groups [1].Value, decodeUnicode);
					});
					if (row != null) {
						// Inside a row, placeholders become quoted, typed literals so that the
						// enclosing expression parses.
						orgValue = ReplaceWithRowValues (orgValue, row, headers, FormulaPlaceholderType.This, true);
					}
					else {
						orgValue = ReplaceDataNames (formDef, orgValue, formIndex, true);
					}

					// Evaluates the whole formula once the DS results and placeholder values have
					// been put in.
					return EvalExpression (ec, orgValue, decodeUnicode);
				}
				return orgValue;
			});
			// Without a row and headers, placeholders are filled from form answers as display
			// text. Otherwise they come from the row cells as untyped text.
			if (row == null || !SharedUtils.HasValues (headers)) {
				text = ReplaceDataNames (formDef, text, formIndex);
				return text;
			}
			return ReplaceWithRowValues (text, row, headers, FormulaPlaceholderType.This, false);
		}

		public static bool ContainsInnerArgFuncNames (string val)
		{
			// Where() returns a lazy sequence that is never null, so this check is always true
			// whatever the input.
			if (InnerArgFuncNames.Where (val.Contains) != null) {
				return true;
			}
			return false;
		}

		public static string GetReplacementForEval (string val, ItemDataType type = ItemDataType.String)
		{
			if (type == ItemDataType.Number) {
				return val;
			}
			else if (type == ItemDataType.DateTime) {
				return DTIMEFMT.FormatWith (val);
			}
			else {
				// A value that holds an apostrophe is wrapped in double quotes, because the quote
				// character cannot be escaped inside an XPath literal. A value that holds both
				// quote types still breaks the literal.
				if (SharedUtils.HasValue (val) && val.Contains ("'")) {
					return DOUBLEQUOTEFMT.FormatWith (val);
				}
				return QUOTEFMT.FormatWith (val);
			}
		}

		public static List<int> GetColumnBinds (string expr, FormulaPlaceholderType forType, List<HeaderConfig> headers)
		{
			var result = new List<int> ();

			if (string.IsNullOrEmpty (expr)) {
				return result;
			}
			var regex = GetRegexForPlaceholderType (forType);

			//first look for explicit column number bindings
			foreach (Match match in regex.Matches(expr)) {
				// An index that fails to parse is taken to be negative and is skipped.
				var colIdx = SharedUtils.ParseIndex (match.Groups [1].Value);
				if (colIdx >= 0) {
					result.AddIfNotExists (colIdx);
				}
			}

			//now look for dataname bindings 
			foreach (Match match in DataNameRegex.Matches(expr)) {
				// Row placeholders are already counted by index above, so they are skipped here.
				if (RegexThis.IsMatch (match.Value) || RegexTarget.IsMatch (match.Value)) {
					continue;
				}
				var dataname = EnsureDataName (match.Groups [1].Value);

				// headers must not be null here, or FindIndex throws.
				var colIdx = headers.FindIndex (h => SharedUtils.FastEqualsIgnoreCase (h.Name, dataname));

				if (colIdx >= 0) {
					result.AddIfNotExists (colIdx);
				}
			}

			return result;
		}

		/// <summary>
		/// Extracts any xpath node sets found in the given expression.  
		/// </summary>
		/// <returns>The node sets in expr.</returns>
		/// <param name="expr">Expr.</param>
		public static List<string> GetNodeSetsInExpr (string expr)
		{
			var result = new List<string> ();
			var matches = XPathNodeSetRegex.Matches (expr);
			foreach (Match match in matches) {
				result.AddIfNotExists (match.Value);
			}
			return result;
		}

		/// <summary>
		/// Extracts any datanames found in the given expression.
		/// </summary>
		/// <returns>The data names in expr.</returns>
		/// <param name="expr">Expr.</param>
		public static List<string> GetDataNamesInExpr (string expr, bool ignoreRowVars = true)
		{
			var result = new List<string> ();
			var matches = DataNameRegex.Matches (expr);
			foreach (Match match in matches) {
				if (!ignoreRowVars || (!RegexThis.IsMatch (match.Value) && !RegexTarget.IsMatch (match.Value))) {
					var dataname = EnsureDataName (match.Groups [1].Value);
					result.AddIfNotExists (dataname);
				}
			}
			return result;
		}

		public static bool ContainsPlaceholders (string text)
		{
			if (string.IsNullOrEmpty (text)) {
				return false;
			}
			return EvalRegex.IsMatch (text) || DataNameRegex.IsMatch (text);
		}

		/// <summary>
		/// Replaces any dataname and indexed column placeholders with either string values or for evaluation - typed values (i.e. strings are wrapped in quotes)
		/// </summary>
		/// <returns>The with row values.</returns>
		/// <param name="expr">Expr.</param>
		/// <param name="row">Row.</param>
		/// <param name="headers">Headers.</param>
		/// <param name="forType">For type.</param>
		/// <param name="forEval">this performs a type based lookup on the corrsponding header field for the value if true and wraps string values with quotes</param>
		/// <param name="encodeScreenValues">Same as forEval (callers name it after the target screen's formula parameter).</param>
		/// <param name="useFormulaStrings">Same as forEval.</param>
		public static string ReplaceWithRowValues (this string expr, RowData row, List<HeaderConfig> headers, FormulaPlaceholderType forType = FormulaPlaceholderType.This, bool forEval = false, bool encodeScreenValues = false, bool useFormulaStrings = false)
		{
			forEval = forEval || encodeScreenValues || useFormulaStrings;
			var regex = GetRegexForPlaceholderType (forType);

			var result = regex.Replace (expr, match => {
				// This overload also resolves column names through headers. A result below zero
				// means an unknown column, and the placeholder is then dropped.
				var colIndex = SharedUtils.ParseIndex (match.Groups [1].Value, headers);
				if (colIndex < 0) {
					return string.Empty;
				}

				var rowVal = (row == null) ? string.Empty : row.CellString (colIndex);

				if (!forEval) {
					return rowVal;
				}
				var type = headers [colIndex].DataType;

				return FormulaUtils.GetReplacementForEval (rowVal, type);
			});

			result = DataNameRegex.Replace (result, match => {
				var dataname = EnsureDataName (match.Groups [1].Value);
				var colIdx = headers.FindIndex (h => SharedUtils.FastEqualsIgnoreCase (h.Name, dataname));

				if (colIdx >= 0) {
					var rowVal = (row == null) ? string.Empty : row.CellString (colIdx);
					if (!forEval) {
						return rowVal;
					}
					var type = headers [colIdx].DataType;

					return FormulaUtils.GetReplacementForEval (rowVal, type);
				}
				// Names that are not columns are left as they are, for a later pass against form
				// fields.
				return match.Value;
			});

			return result;

		}

		public static string ReplaceDataNames (this FormDef form, string expr, FormIndex relativeToIndex, bool forEval = false)
		{
			if (string.IsNullOrEmpty (expr)) {
				if (!forEval) {
					return string.Empty;
				}

				// In eval mode an empty expression becomes the literal '' so that it stays a valid
				// XPath operand.
				return GetReplacementForEval (string.Empty, ItemDataType.String);
			}
			expr = DataNameRegex.Replace (expr, match => {
				// target[...] placeholders are kept for a later target-row pass.
				if (forEval && RegexTarget.IsMatch (match.Value)) {
					return match.Value;
				}
				var datapath = EnsureDataName (match.Groups [1].Value);

				var answer = form.Instance.GetAnswerForDataName (datapath, relativeToIndex);
				if (answer == null) {
					if (!forEval) {
						return string.Empty;
					}
					return GetReplacementForEval (string.Empty, ItemDataType.String);
				}
				if (forEval) {
					string result = string.Empty;
					// The answer's type decides the literal form: numbers bare, dates wrapped in
					// DATE('...'), and all else quoted.
					var type = GetItemDataType (answer, out result);
					return GetReplacementForEval (result, type);
				}
				return answer.GetDisplayText ();
			});
			return expr;
		}

		/// <summary>
		/// Replaces the evals with their result if the text was an eval expression, unicode decodes
		/// all values by default.
		/// </summary>
		/// <returns>The evals.</returns>
		/// <param name="ec">Evaluation context.</param>
		/// <param name="text">Text.</param>
		public static string ReplaceEvals (this EvaluationContext ec, string text, bool decodeUnicode = true, bool noCache = false, FormInstance model = null)
		{
			// Unlike EvalText, this evaluates every eval block, with no DS-function pre-pass and
			// no placeholder filling.
			text = EvalRegex.Replace (text, match => {
				string matched = match.Groups [1].Value;
				if (string.IsNullOrEmpty (matched)) {
					matched = match.Groups [2].Value;
				}
				return ec.EvalExpression (matched, decodeUnicode, noCache, model);
			});
			return text;
		}

		/// <summary>
		/// Extracts  a valid dataname from the given placeholder e.g. extracts 'my_field' from placeholders
		/// of the form {{my_field}}
		/// </summary>
		/// <returns>The data name.</returns>
		/// <param name="pholder">Pholder.</param>
		public static string ExtractDataName (string pholder)
		{
			return EnsureDataName ((DataNameRegex.Match (pholder)).Groups [1].Value);
		}

		public static List<string> ExtractDSFunctionInnerArgExternalIds (string expr)
		{
			if (!SharedUtils.HasValue (expr)) {
				return new List<string> ();
			}
			if (ContainsInnerArgFuncNames (expr)) {
				var matches = InnerArgFuncNameRegex.Matches (expr);
				var datanames = new List<string> ();
				for (int i = 0; i < matches.Count; i++) {
					// Group 2 is the quoted first argument, for example 'rows' in
					// DSSUM('rows',...).
					datanames.AddIfNotExists (matches [i].Groups [2].Value);
				}
				return datanames;
			}
			return new List<string> ();
		}

		/// <summary>
		/// Ensures that any column index in the given dataname is replaced with the internal suffix
		/// so that the matching can be performed
		/// </summary>
		/// <returns>The data name.</returns>
		/// <param name="dataname">Dataname.</param>
		public static string EnsureDataName (string dataname)
		{
			if (dataname == null) {
				return null;
			}
			// Trimmed after the suffix step so that "{{ grid[2] }}" and "{{grid[2]}}" give the
			// same key.
			dataname = dataname.ReplaceDataNameColumnWithInternalSuffix ().Trim ();
			return dataname;
		}

		public static string ReplaceDataNameColumnWithInternalSuffix (this string val)
		{
			return DataNameColIndexRegex.Replace (val, delegate(Match m) {
				return INTERNALSUFFIX + m.Groups [1].Value;
			});
		}

		public static string InterpolateWithTerms (this string input, string termsString)
		{
			if (string.IsNullOrWhiteSpace (input) || string.IsNullOrWhiteSpace (termsString)) {
				return string.Empty;
			}
			var terms = termsString.Split (new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

			// "{{this}}" gives the whole terms string, and "{{this[1]}}" gives the second
			// space-separated term. An index past the end gives an empty string.
			return Regex.Replace (input, "{{this(?<indexer>\\[(?<index>[0-9]+)\\])*}}", m => {
				if (m.Groups ["indexer"].Success && m.Groups ["index"].Success) {
					int index;
					if (int.TryParse (m.Groups ["index"].Value, out index) && index < terms.Length) {
						return terms [index];
					}
				}
				else {
					return termsString;
				}
				return string.Empty;
			}, RegexOptions.IgnoreCase | RegexOptions.Compiled);
		}

		/// <summary>
		/// This converts the org dataname e.g. testField01 into 'testField01zzColIndex' for internal use
		/// </summary>
		/// <returns>The internal data name.</returns>
		/// <param name="fieldName">Field name.</param>
		public static string ToInternalDataName (string fieldName, int colIndex)
		{
			// Example: ("qty", 2) gives "qtyzz2".
			return "{0}{1}{2}".FormatWith (fieldName, INTERNALSUFFIX, colIndex);
		}

		public static ItemDataType GetItemDataType (this IAnswerData answer, out string val)
		{
			if (answer == null) {
				val = string.Empty;
				return ItemDataType.String;
			}
			// The value is serialized the same way for every type. Only the returned type decides
			// how it is quoted.
			val = XFormAnswerDataSerializer.SerializeAnswerData (answer);

			if (answer is DateTimeData || answer is DateData || answer is TimeData) {
				return ItemDataType.DateTime;
			}
			if (answer is DecimalData || answer is IntegerData) {
				return ItemDataType.Number;
			}
			return ItemDataType.String;
		}

		public static bool IsInternal (string dataName)
		{
			return InternalSuffixRegex.IsMatch (dataName);
		}

		public static string RemoveInternal (string dataName)
		{
			// Every "zz" plus digits is removed, so "azz1bzz2" becomes "ab".
			return InternalSuffixRegex.Replace (dataName, string.Empty);
		}

		public static Regex GetRegexForPlaceholderType (FormulaPlaceholderType forType)
		{
			if (forType == FormulaPlaceholderType.This) {
				return RegexThis;
			}
			else if (forType == FormulaPlaceholderType.Target) {
				return RegexTarget;
			}
			// Any placeholder type other than This or Target uses the "$this[...]" form.
			return RegexThisDollar;
		}
	}
}
