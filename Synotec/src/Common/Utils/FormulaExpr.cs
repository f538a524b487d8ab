/*
 * Rewrites a formula's placeholders once into XPath variables and then evaluates it repeatedly
 * against an evaluation context. InitFormulaAndVars must run first. It maps row column indexes to
 * variable names in FormulaRowVars and other datanames to FormulaFieldVars. Prepare seeds the
 * field variables into the context, and IsTrue or Result evaluate the rewritten expression,
 * optionally binding this.
 */
using System;
using System.Collections.Generic;
using NRosa.Core.Model;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Instance;

namespace Synotec.Common.Utils
{
	public class FormulaExpr
	{
		protected string _preppedExpression;
		protected bool _containsThisVar = false;

		private EvaluationContext _evalContext = null;
		protected FormInstance _formInstance;

		public string Formula {
			get;
			set;
		}

		public Dictionary<int,string> FormulaRowVars {
			get;
			set;
		}

		public Dictionary<string,object> FormulaFieldVars {
			get;
			set;
		}

		/// <summary>
		/// Created on first use unless SetEvalContext has already supplied a context.
		/// </summary>
		public EvaluationContext EvalContext {
			get{ 
				if (_evalContext == null) {
					_evalContext = new EvaluationContext ();
				}
				return _evalContext;
			}
		}

		public void SetEvalContext (EvaluationContext ec)
		{
			_evalContext = ec;
		}

		public void SetFormInstance (FormInstance instance)
		{
			_formInstance = instance;
		}

		public void InitFormulaAndVars (FormulaPlaceholderType forType, List<HeaderConfig> headers = null)
		{
			var regex = FormulaUtils.GetRegexForPlaceholderType (forType);

			FormulaRowVars = new Dictionary<int, string> ();
			// For the This type, {{this[2]}} becomes $this2 if ParseIndex yields 2; a negative
			// index removes the placeholder entirely.
			_preppedExpression = regex.Replace (Formula, match => {
				var colIndex = SharedUtils.ParseIndex (match.Groups [1].Value);
				if (colIndex < 0) {
					return string.Empty;
				}
				if (!FormulaRowVars.ContainsKey (colIndex)) {
					var varPrefix = (forType == FormulaPlaceholderType.Target) ? "target" : "this";
					FormulaRowVars.Add (colIndex, varPrefix + colIndex.ToString ());
				}
				return  "$" + FormulaRowVars[colIndex];
			});

			FormulaFieldVars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			// Datanames that match a header name reuse the same row variable as an indexed column;
			// any other dataname becomes a field variable that starts as an empty string.
			_preppedExpression = FormulaUtils.DataNameRegex.Replace (_preppedExpression, match => {
				if (FormulaUtils.RegexThis.IsMatch (match.Value) || FormulaUtils.RegexTarget.IsMatch (match.Value)) {
					return match.Value;
				}
				var dataname = FormulaUtils.EnsureDataName (match.Groups [1].Value);
				int colIdx = -1;
				if (headers != null) {
					colIdx = headers.FindIndex (h => SharedUtils.FastEqualsIgnoreCase (h.Name, dataname));
				}

				if (colIdx >= 0) {
					if (!FormulaRowVars.ContainsKey (colIdx)) {
						var varPrefix = (forType == FormulaPlaceholderType.Target) ? "target" : "this";
						FormulaRowVars.Add (colIdx, varPrefix + colIdx.ToString ());
					}
					return  "$" + FormulaRowVars[colIdx];
				}
				else {
					if (!FormulaFieldVars.ContainsKey (dataname)) {
						FormulaFieldVars.Add (dataname, string.Empty);
					}
					return  "$" + dataname;
				}
			});

			// The dictionary ignores case, so {{THIS}} also sets the flag.
			_containsThisVar = FormulaFieldVars.ContainsKey (FormulaUtils.THIS);

		}

		public virtual void Prepare ()
		{
			if (FormulaFieldVars == null) {
				return;
			}
			foreach (var fieldName in FormulaFieldVars) {
				EvalContext.SetVariable (fieldName.Key, fieldName.Value);
			}
		}

		public bool IsTrue (object thisValue = null)
		{
			// Without a value, any earlier binding of this stays in the context.
			if (_containsThisVar && thisValue != null) {
				EvalContext.SetVariable (FormulaUtils.THIS, thisValue);
			}
			// failSilent is false, so evaluation errors propagate as XPathException.
			return EvalContext.EvalExpressionBool (_preppedExpression, false, _formInstance);
		}

		public string Result (object thisValue = null)
		{
			if (_containsThisVar && thisValue!=null) {
				EvalContext.SetVariable (FormulaUtils.THIS, thisValue);
			}

			return EvalContext.EvalExpression (_preppedExpression, false, false, _formInstance);
		}
	}
}
