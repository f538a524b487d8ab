using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Utils;
using NRosa.Xpath;
using NRosa.Xpath.Expr;
using NRosa.Xpath.Parser;
using NRosa.Xpath.Value;
using ServiceStack.Common;

namespace Synotec.Common.Utils
{
	public abstract class FormulaHelperBase<TAnswer> where TAnswer : FormAnswerBase<TAnswer>
	{
		public const string HIDEROWIF = "{{!HIDEROWIF(";
		public const string HIDEIFSTART = "{{!HIDEIFSTART(";
		public const string REPEATROWHIDEIF = "{{!REPEATIFROWHIDE(";
		public const string REPEATHIDESTARTIF = "{{!REPEATHIDESTARTIF(";
		public const string REPEATEND = "{{!REPEATEND}}";
		public const string HIDEIFEND = "{{!HIDEIFEND}}";
		/// <summary>
		/// Doubled braces are literal braces for string.Format, so the result reads
		/// "{{!IMAGE|a|b|c|d|e|f}}" with the six arguments in place.
		/// </summary>
		public const string IMAGE = "{{{{!IMAGE|{0}|{1}|{2}|{3}|{4}|{5}}}}}";

		public static readonly Regex HideRowIfWithBracketsRegex = new Regex(@"({{\!HIDEROWIF\()(.*?)\)}}",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public static readonly Regex HideRowIfRegex = new Regex(@"{{\!HIDEROWIF\((.*?)\)}}",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public static readonly Regex RepeatHideRowIfRegex = new Regex(@"{{\!REPEATIFROWHIDE\((.*?)\)}}",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public static readonly Regex HideIfStartWithBracketsRegex = new Regex(@"({{\!HIDEIFSTART\()(.*?)\)}}",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public static readonly Regex HideIfStartRegex = new Regex(@"{{\!HIDEIFSTART\((.*?)\)}}",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		/// <summary>
		/// The greedy ".*" runs to the last "}}" on the line, so any text after HIDEIFEND on that
		/// line is taken into the match.
		/// </summary>
		public static readonly Regex HideIfEndRegex = new Regex(@"{{\!HIDEIFEND.*}}",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		/// <summary>
		/// Matches the first HIDEIFEND after each HIDEIFSTART because the body is lazy, so nested
		/// HIDEIFSTART blocks pair the outer start with the inner end. Surrounding whitespace is
		/// dropped with the markers, so a hidden block leaves no blank line behind.
		/// </summary>
		public static readonly Regex HideIfStartEndRegex = new Regex(@"{{\!HIDEIFSTART\((.*?)\)}}[\s]*([\S|\s]*?)[\s]*{{\!HIDEIFEND}}",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public static readonly Regex RepeatHideIfStartRegex = new Regex(@"{{\!REPEATHIDESTARTIF\((.*?)\)}}",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public static readonly Regex RepeatStartRegex = new Regex(@"{{\!REPEATSTART.*?}}",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public static readonly Regex RepeatEndRegex = new Regex(@"{{\!REPEATEND.*?}}",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public static readonly Regex RepeatRowRegex = new Regex(@"{{\!REPEATROW.*?}}",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		/// <summary>
		/// Format string for building a length check: {0} is the value, {1} and {2} the minimum and
		/// maximum length. The tripled braces escape to a literal "{min,max}" quantifier, so a min
		/// of 2 and a max of 5 give "^.{2,5}$".
		/// </summary>
		public const string RestrictLengthRegex = @"REGEX({0}, ""^.{{{1},{2}}}$"")";

		/// <summary>
		/// Singleline lets a repeat body span lines. The lazy body pairs each REPEATSTART with the
		/// nearest REPEATEND, so repeats cannot be nested.
		/// </summary>
		public static readonly Regex RepeatRegex = new Regex(@"{{\!REPEATSTART}}(.*?){{\!REPEATEND}}",
			RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		// Must be a RepeatHeader, or a sub field of a Repeat header
		public static readonly Regex HideRepeatPlaceholder =
			new Regex(@"\|\((\w+)\|\d+\)", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public static readonly Regex ExcelImageRegex = new Regex(@"{{\!IMAGE(.*?)}}",
			RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public delegate string GetPlaceHolder(string placeholder, string value, TAnswer parent, TAnswer answer, int repeatIdx);
		protected abstract List<TAnswer> FormAnswers { get; }
		protected abstract IDateTimeFormatter DateTimeFormatter { get; }
		/// <summary>
		/// Shared mutable state: it is reset to 0 before and after each repeat expansion, and the
		/// nested ReplaceAllPlaceholders call inside the loop can reset it as well, so one instance
		/// is not safe for concurrent renders.
		/// </summary>
		protected int CurrentItemNo { get; set; }//used when replacing repeat placeholders

		public EvaluationContext EvalCtxt { get; set; }

		protected bool HasFormAnswers => FormAnswers != null && FormAnswers.Count > 0;
		/// <summary>
		/// Order matters: repeats expand first so their bodies get per-row answers, then hidden
		/// blocks are removed before EVALs run so formulas inside them that reference hidden fields
		/// are never evaluated. Escaped braces are restored last so they are not mistaken for
		/// placeholders.
		/// </summary>
		public string ReplaceAllPlaceholders(string text, TAnswer parent = null, bool replaceWithAnswerText = false,
			char removeTrailing = default(char))
		{
			if (text.IsNullOrEmpty())
				return string.Empty;

			//FIRST, replace any REPEAT body
			if (FormAnswers != null)
				text = ReplaceRepeats(text, replaceWithAnswerText, removeTrailing);

			//SECOND, replace any HIDEIFSTART/HIDEIFEND fields
			//    - first evaluate the HIDEIFSTART part, then if false replace everything within it - this ensures that
			//    - any placeholders that reference any hidden fields do not error out when being evaluated
			text = ReplaceHideIfStartEnd(text, parent);
			//we have to do this after repeats and hideIf checks because repeats can contain
			//both hideIf checks as well as regular fields

			//FOURTH, we replace any placeholders
			text = ReplaceEvals(text, parent);
			text = ReplaceDataNames(text, parent, replaceWithAnswerText);

			//FIFTH, we remove the escape syntax we've set for {{ and }} syntax
			// so that they are not treated as definitions, but actual strings
			text = EscapeTemplateSyntax(text);

			//have to do this at the end otherwise EVAL will fail

			return text;
		}

		public string EscapeTemplateSyntax(string text)
		{
			if (text.IsNullOrEmpty())
				return text;

			// "{*{" and "}*}" are how a template writes literal double braces; they only become
			// "{{" and "}}" after every placeholder pass is done.
			text = text.Replace("{*{", "{{").Replace("}*}", "}}");

			return text;
		}


		/// <summary>
		/// Will find any REPEAT fields that contain current placeholders, 
		/// retrieve valid answer options for it and repeat it until there are no 
		/// more answers, replacing placeholders every time it repeats, after which
		/// it removes any unused options for this placeholder in right to left order
		/// </summary>
		public string ReplaceRepeats(string body, bool replaceWithAnswerText = false,
			char removeTrailing = default(char))
		{
			if (body.IsNullOrEmpty())
				return body;

			// Each repeat block is expanded once per answer of the repeat group that owns the
			// first non-builtin placeholder in the body. A body with no placeholders is removed
			// entirely.
			body = RepeatRegex.Replace(body, match =>
			{
				var sbRepeat = match.Groups[1].Value;

				var placeholders = FormulaUtils.DataNameRegex.Matches(sbRepeat);

				if (placeholders.Count == 0)
					return string.Empty;

				var lst = new List<TAnswer>();

				foreach (var m in placeholders)
				{
					var dataname = SharedUtils.ExtractDataName(m.ToString(), true);

					if (dataname.StartsWith("%")) continue;

					// The search stops at the first placeholder whose parent resolves to a repeat
					// group. Answers that are not a repeat group are discarded and the next
					// placeholder is tried; if none qualifies, the list is empty and the block
					// renders as nothing.
					if ( FormEntryUtils.FindParentOfDataName(FormAnswers, dataname)?.Name is { } repeatParent)
					{
						FormEntryUtils.FindAllAnswersByDataName(FormAnswers, repeatParent, lst);

						if (lst.Count > 0 && lst[0].Type == FormElementType.RepeatGroup)
							break;

						lst.Clear();
					}
				}

				var replacement = string.Empty;

				//we're keeping track of the repeat item we're replacing, since we want to skip any hidden
				// ones if they exist
				CurrentItemNo = 0;

				while (CurrentItemNo < lst.Count)
				{
					// Each row is rendered with its own answer as parent, so placeholders resolve
					// within that row. removeTrailing is not passed down, so it is only applied to
					// the joined output of all rows.
					var text = ReplaceAllPlaceholders(sbRepeat, lst[CurrentItemNo], replaceWithAnswerText);
					text = ReplaceHideIfStartEnd(text, lst[CurrentItemNo]);

					replacement += text;
					CurrentItemNo += 1;
				}
				CurrentItemNo = 0;

				// Strips trailing whitespace and then a trailing separator; for example "a, b, "
				// with ',' becomes "a, b".
				if (removeTrailing != default(char))
					replacement = replacement.TrimEnd().TrimEnd(removeTrailing);

				return replacement;
			});

			return body;
		}

		/// <summary>
		/// Will replace all placeholders with any HIDIFESTART/HIDEIFEND field
		/// if HIDEIFSTART is true
		/// </summary>
		public string ReplaceHideIfStartEnd(string expr, TAnswer parent)
		{
			if (expr.IsNullOrEmpty())
				return string.Empty;

			expr = HideIfStartEndRegex.Replace(expr, match =>
			{
				var check = match.Groups[1].Value;
				var text = match.Groups[2].Value;

				// If the condition is false the body is kept with the markers removed; if it is
				// true the whole block is removed. A result that does not parse as "true" counts
				// as false, so the body is shown.
				if (!EvalExpressionBool(check, parent))
					return text;//else we hide it

				return string.Empty;
			});

			return expr;
		}

		/// <summary>
		/// Identifies any placeholders that are either DATANAME, or AnswerText
		/// the evaluates them, replacing the actual placeholder with the evaluation/text
		/// </summary>
		public string ReplaceDataNames(string expr, TAnswer parent, bool replaceWithAnswerText = false, bool forEval = false, Dictionary<string, TAnswer> children = null)
		{
			if (expr.IsNullOrEmpty())
				return string.Empty;

			//now we replace data placeholders
			expr = FormulaUtils.DataNameRegex.Replace(expr, match =>
			{
				var dataname = SharedUtils.ExtractDataName(match.ToString(), true);

				string val = null;
				// A "%" prefix marks a built-in such as a date and is looked up in BuiltIns rather
				// than in the answers.
				if (dataname.StartsWith("%"))
				{
					val = GetTextForBuiltin(dataname.Substring(1), replaceWithAnswerText);
				}
				else if (HasFormAnswers)
				{
					TAnswer answer = default(TAnswer);
					TAnswer childAnswer = default(TAnswer);

					if (children != null) //these are repeat
					{
						var datanameParent = FormEntryUtils.FindParentOfDataName(FormAnswers, dataname)?.Name;

						// we need to make sure that the children contains an entry for the current dataname
						// some repeat group rows might not have them visible, and need to be skipped
						if (children.ContainsKey(datanameParent) && children[datanameParent] != null)
						{
							if (children.Any(c =>
								c.Value?.Answers != null &&
								c.Value.Answers.Any(a => a.Name == dataname)))
							{
								childAnswer = children.First(c => c.Value?.Answers?.Any(a => a.Name == dataname) == true).Value;
								answer = FormEntryUtils.FindAnswerWithin(FormAnswers, dataname, childAnswer);
							}
						}
						else if (parent.Answers.Any(a => a.Name == dataname))
						{
							answer = FormEntryUtils.FindAnswerWithin(FormAnswers, dataname, parent);
						}
					}
					else
						answer = FormEntryUtils.FindAnswerWithin(FormAnswers, dataname, parent);

					if (answer == null)
						val = string.Empty;
					else if (replaceWithAnswerText)
						val = answer.GetAnswerText(DateTimeFormatter);
					else
						val = answer.Value;
				}

				if (val == null)
					val = string.Empty;
				else
					val = val.Trim();

				if (!forEval)
					return val;

				//xpath uses ' for wrapping string values
				//we want to preserve whatever is in the string
				//so we replace any ' with the unicode representation, and then wrap
				//in the xpath the '
				val = val
					//we want to replace any smart quotes
					.Replace("‘", "'")
					.Replace("’", "'")

					//replace any apostrophes with the \u0027 unicode code point
					//so the Xpath parser doesn't try to parse it
					.Replace("'", "\\u0027")
					.Replace("\"", "\\u0022");//replace any double quotes with the unicode equivalent

				return "'" + val + "'";

			});

			return expr;
		}

		/// <summary>
		/// This will evaluate and replace any text that is within EVAL syntax
		/// %EVAL(EvalExpression(present)) or %EVAL[EvalExpression(present)]
		/// </summary>
		public string ReplaceEvals(string text, TAnswer parent, Dictionary<string, TAnswer> children = null)
		{
			text = FormulaUtils.EvalRegex.Replace(text, match =>
			{
				var exp = match.Groups[1].Value;

				//if brackets didn't match, we try slashes
				if (string.IsNullOrEmpty(exp))
					exp = match.Groups[2].Value;

				return EvalExpression(exp, parent, children);
			});
			return text;
		}


		public string GetTextForBuiltin(string builtInName, bool useProviderDateFormat = true)
		{
			if (!BuiltIns.ContainsKey(builtInName))
				return string.Empty;

			//if we need to convert DateTime values to short or long datetime.
			//this is so we can work with UTCToday etc. values
			var val = BuiltIns[builtInName].Invoke();

			if (val is DateTime dt)
			{
				// Built-ins with UTC in their name, or any date when the provider format is not
				// wanted, are given as ISO 8601 so the text stays stable for formulas; otherwise
				// the local short date format is used.
				if (!useProviderDateFormat || builtInName.ToUpper().Contains("UTC"))
					return DateHelper.To8601DateTime(dt);

				return DateTimeFormatter.ToShortDateTime(dt, true);
			}

			return val?.ToString();
		}



		/// <summary>
		/// Will attempt to evaluate the expression using Xpath engine
		/// If the expression contains DATANAMES, they must be checked first and replaced with their values
		/// </summary>
		public string EvalExpression(string expr, TAnswer parent, Dictionary<string, TAnswer> children = null)
		{
			// Data names are swapped for quoted literals before the smart quotes are normalised,
			// so quotes inside answer values are already escaped and are not affected.
			expr = ReplaceDataNames(expr, parent, forEval: true, children: children);

			//if variable is null we throw an exception in engine, not our problem
			//but try and catch it in case, so the app doesnt break

			//for smart quotes, we need to make sure they're replaced with regular ' 
			//since xpath only works with single quotes
			expr = expr.Replace("‘", "'").Replace("’", "'");
			expr = expr.Replace("“", "\"").Replace("”", "\"");

			try
			{
				//you can only do things like this due to bad design of NRosaXpath - they really should have
				//exposed a ToString() method for us!

				return SharedUtils.DecodeUnicodeSequences(XPathFuncExpr.ToString(XPathParseTool.ParseXPath(expr).Eval(null, EvalCtxt), true));
			}
			catch (NullReferenceException)
			{
				throw new XPathException("Invalid or poorly formed formula: " + expr);
			}
			catch (XPathSyntaxException)
			{
				throw new XPathException("Invalid or poorly formed formula: " + expr);
			}
		}

		public static bool IsValidFormula(string expr, bool parseOnly = false)
		{
			//try to evaluate just using XPath itself should be enough to check if valid
			//but we also need to remove any DATANAMES and %BUILT syntax, replace with dummy single-quoted strings

			//for dataname, we want to look for all types of dataname matches and replace them with the number 1 
			//this also means that standard math formulas will still work but automatically compare numbers
			//eg. K1 + 5 > 20 becomes 1 + 5 > 20 which is still valid
			expr = FormulaUtils.DataNameRegex.Replace(expr, match =>
			{
				return "'123'";
			});

			try
			{
				var parsedXPath = XPathParseTool.ParseXPath(expr);

				if (parseOnly)
					return true;

				// A full evaluation with an empty context also catches errors that only show at
				// run time, such as unknown functions. The result is not used; only success
				// matters.
				var decoded = SharedUtils.DecodeUnicodeSequences(XPathFuncExpr.ToString(parsedXPath.Eval(null, new EvaluationContext()), true));

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static bool ContainsPlaceholders(string text)
		{
			if (string.IsNullOrEmpty(text))
				return false;

			return RepeatRegex.IsMatch(text) || FormulaUtils.ContainsPlaceholders(text);
		}

		/// <summary>
		/// Will check if any text to see if it contains a built in expression, of a type defined by an Enum
		/// </summary>
		public static bool ContainsBuiltIn<TEnum>(string text, TEnum[] searchIn = null)
		{
			if (!ContainsBuiltIn(text))
				return false;

			if (searchIn == null)
				return true;

			return searchIn.Any(b => text.ContainsIgnoreCase(b.ToString()));
		}

		public static bool ContainsBuiltIn(string text)
		{
			return text.HasValue() && text.Contains("{{%");
		}

		/// <summary>
		/// Will evaluate an expression and return a bool, since not all evaluate to true/false by default
		/// </summary>
		public bool EvalExpressionBool(string expr, TAnswer parent, Dictionary<string, TAnswer> children = null)
		{
			// A result that does not parse as a bool, such as "1" or an empty string, leaves
			// result false.
			bool.TryParse(EvalExpression(expr, parent, children), out var result);

			return result;
		}

		/// <summary>
		/// Keys are case-insensitive, so "%today" and "%TODAY" resolve to the same entry.
		/// </summary>
		public Dictionary<string, Func<object>> BuiltIns = new Dictionary<string, Func<object>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Works like ReplaceAllPlaceholders but hands each resolved value to getPlaceholder
		/// instead of inserting it. Repeats can nest one level of child repeat groups, where each
		/// row pairs a parent with one entry per child group.
		/// </summary>
		public string ParameteriseAllPlaceholders(string text, GetPlaceHolder getPlaceholder, TAnswer parent = null, int repeatIdx = -1, bool replaceWithAnswerText = false,
			char removeTrailing = default(char), bool atleastOneRepeat = false, List<(TAnswer parent, Dictionary<string, TAnswer> children)> childrenAndParent = null)
		{
			//FIRST, replace any REPEAT body
			text = RepeatRegex.Replace(text, match =>
			{
				var sbRepeat = match.Groups[1].Value;

				var placeholders = FormulaUtils.DataNameRegex.Matches(sbRepeat);

				if (placeholders.Count == 0)
					return string.Empty;

				var lst = new List<TAnswer>();

				var childrenDict = new List<(TAnswer parent, Dictionary<string, TAnswer> children)>();

				foreach (var m in placeholders)
				{
					var dataname = SharedUtils.ExtractDataName(m.ToString(), true);

					if (dataname.StartsWith("%")) continue;

					if (FormEntryUtils.FindParentOfDataName(FormAnswers, dataname)?.Name is { } repeatParent)
					{
						FormEntryUtils.FindAllAnswersByDataName(FormAnswers, repeatParent, lst);

						foreach (var repeat in lst) //we need to check each repeat for multiple children
						{
							if (repeat.Answers?.Where(p => p.Type == FormElementType.RepeatGroup) is { } repeatChildren &&
							    repeatChildren.HasValues())
							{

								// Child groups are keyed by name; only those that have an answer
								// named in this block are kept. The row count is the largest child
								// count, and shorter children give null at the extra indexes.
								var repeatChildrenDistinct = repeatChildren.DistinctBy(c => c.Name).ToList();
								var repeatChildrenDictionary = new Dictionary<string, List<TAnswer>>();

								//first we get all distinct children
								foreach (var ch in repeatChildrenDistinct)
								{
									//now make sure these children contain any of our placeholders on it
									if (repeatChildren?.Where(c => c.Name == ch.Name).Any(c => c.Answers?.Any(a =>
											a.Name.In(placeholders.Cast<Match>()
												.Select(m => SharedUtils.ExtractDataName(m.Value, true))
												.ToArray())) == true) == true)
									{
										//when instead of filtering for all repeats for that child
										//we get all repeats
										repeatChildrenDictionary.Add(ch.Name, repeatChildren.Where(c => c.Name == ch.Name).ToList());
									}
								}

								var maxRepeats = repeatChildrenDictionary.HasValues()
									? repeatChildrenDictionary.Max(c => c.Value.Count)
									: 0;

								if (maxRepeats > 0)
								{
									//we need to assemble the array of children correctly
									//so we take the first item of the children dictionary
									//and we need to add all repeats since they could have multiples
									for (int i = 0; i < maxRepeats; i++)
									{
										childrenDict.Add((repeat, repeatChildrenDictionary.ToDictionary(d => d.Key, d => d.Value.ElementAtOrDefault(i))));
									}

									continue;
								} //if its less than 0, we keep flowing
							}

							// A repeat without matching child groups still yields one row with no
							// children.
							childrenDict.Add((repeat, null));
						}

						//we're getting the children group here, so we can later
						//check to see if we have any repeat children 
						if (childrenDict.Count > 0 && childrenDict[0].parent.Type == FormElementType.RepeatGroup)
							break;

						childrenDict.Clear();
						lst.Clear();
					}

				}

				var replacement = string.Empty;

				//we're keeping track of the repeat item we're replacing, since we want to skip any hidden
				// ones if they exist
				CurrentItemNo = 0;

				while (CurrentItemNo < childrenDict.Count)
				{
					// repeatIdx indexes childrenDict, so the recursive call gets the same list as
					// childrenAndParent in order to look up that row's children.
					var text = ParameteriseAllPlaceholders(sbRepeat, getPlaceholder, childrenDict[CurrentItemNo].parent, CurrentItemNo, replaceWithAnswerText, childrenAndParent: childrenDict);
					text = ReplaceHideIfStartEnd(text, childrenDict[CurrentItemNo].parent);

					replacement += text;
					CurrentItemNo += 1;
				}
				CurrentItemNo = 0;

				if (removeTrailing != default(char))
					replacement = replacement.TrimEnd().TrimEnd(removeTrailing);

				//if we still don't have any at least one repeat and we're unsure
				//if we actually have to repeat or not, we return what the body
				//we must return sbRepeat since we're not removing placeholders
				if (atleastOneRepeat &&
					replacement.IsNullOrEmpty())
				{
					if (removeTrailing != default(char))
						sbRepeat = sbRepeat.TrimEnd().TrimEnd(removeTrailing);

					return sbRepeat;
				}

				return replacement;
			});

			//SECOND, replace any HIDEIFSTART/HIDEIFEND fields
			//    - first evaluate the HIDEIFSTART part, then if false replace everything within it - this ensures that
			//    - any placeholders that reference any hidden fields do not error out when being evaluated
			text = ReplaceHideIfStartEnd(text, parent);
			//we have to do this after repeats and hideIf checks because repeats can contain
			//both hideIf checks as well as regular fields

			//FOURTH, we replace any placeholders
			text = FormulaUtils.EvalRegex.Replace(text, match =>
			{
				var formula = match.Groups[1].Value;

				if (string.IsNullOrEmpty(formula))
					formula = match.Groups[2].Value;

				return getPlaceholder(formula, EvalExpression(formula, parent), default(TAnswer), default(TAnswer), repeatIdx);
			});

			text = FormulaUtils.DataNameRegex.Replace(text, match =>
			{
				var dataname = SharedUtils.ExtractDataName(match.ToString(), true);

				TAnswer answer = default(TAnswer);

				string val = null;
				if (dataname.StartsWith("%"))
				{
					var key = dataname.Substring(1).ToUpper();

					val = GetTextForBuiltin(key, replaceWithAnswerText);
				}
				else if (HasFormAnswers)
				{
					var datanameParent = FormEntryUtils.FindParentOfDataName(FormAnswers, dataname)?.Name;

					if (parent?.Answers?.Any(a => SharedUtils.FastEqualsIgnoreCase(a.Name, datanameParent ?? string.Empty, false)) == true)
					{ //we are within a repeat
						// Inside a repeat, the value comes from this row's child of the matching
						// group. If it is absent, it falls back to a search under the parent.
						answer = childrenAndParent[repeatIdx].children?.Values?
							.FirstOrDefault(a => a is FormAnswerBase<TAnswer> f && f.Name == datanameParent)?.Answers?.FirstOrDefault(a => a.Name == dataname);

						if (answer == null)
						{
							answer = FormEntryUtils.FindAnswerWithin(FormAnswers, dataname, parent);
						}
					}
					else
						answer = FormEntryUtils.FindAnswerWithin(FormAnswers, dataname, parent);


					if (answer == null)
						val = string.Empty;
					else if (replaceWithAnswerText)
						val = answer.GetAnswerText(DateTimeFormatter);
					else
						val = answer.Value;
				}

				if (val == null)
					val = string.Empty;
				else
					val = val.Trim();

				var repeatParent = FormEntryUtils.FindParentOfDataName(FormAnswers, dataname);
				return getPlaceholder(match.Value, val, repeatParent, answer, repeatIdx);//don't wrap in parentheses			
			});

			return text;
		}

		public bool ContainsRepeatFields(string expr)
		{
			return FormulaUtils.GetDataNamesInExpr(expr, true)
				.Select(d => FormEntryUtils.FindParentOfDataName(FormAnswers, d))
				.Where(p => p != null)
				.Any(d => d.Type == FormElementType.RepeatGroup);
		}
	}
}
