/*
 * Checks the NRosa XPath engine end to end. Formulas are parsed with XPathParseTool, evaluated
 * against one small shared instance and rendered to text, so each expected value is the final
 * string. Further tests cover syntax errors, the order of variable lookup, hot data read at
 * evaluation time, data-source aggregates and TreeElement.Populate merging saved data into a typed
 * template.
 */
using System;
using NRosa.Core.Model;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Data;
using NRosa.Core.Model.Instance;
using NRosa.Xform.Parse;
using NRosa.Xpath;
using NRosa.Xpath.Expr;
using NRosa.Xpath.Parser;
using Synotec.Mobile;
using Xunit;

namespace Synotec.Tests.NRosa
{
	[Collection("NRosa")]
	public class XPathTests
	{
		/// <summary>
		/// The shared instance has a = 2, x = 'top' and two r rows, with n 1 and 4 and x 'r0' and
		/// 'r1'; Eval uses a fresh EvaluationContext when none is given.
		/// </summary>
		static readonly FormInstance Data = XFormParser.RestoreDataModel("<data><a>2</a><x>top</x><r><n>1</n><x>r0</x></r><r><n>4</n><x>r1</x></r></data>", null);

		/// <summary>As FormulaUtils evaluates every formula of the app.</summary>
		static string Eval(string xpath, EvaluationContext ec = null) => XPathFuncExpr.ToString(XPathParseTool.ParseXPath(xpath).Eval(Data, ec ?? new EvaluationContext()), true);

		/// <summary>
		/// 7 mod 4 div 2 groups left to right as 3 div 2 = 1.5, so the first formula is 1 + 6 - 1.5
		/// = 5.5. '10' = '10.0' compares as strings and 10 != '10.0' as numbers, so both are false.
		/// r[1] is 1-based. round(2.5) = 3 and int(-3.7) = -3 give 27. substr is 0-based with an
		/// exclusive end, while substring is 1-based. 2024 is a leap year, so the date gap is 2.
		/// </summary>
		[Theory]
		[InlineData("1 + 2 * 3 - 7 mod 4 div 2", "5.5")]
		[InlineData("-(2 - 5) * 2", "6")]
		[InlineData("'5' + 1", "6")]
		[InlineData("'abc' + 1", "NaN")]
		[InlineData("true() + 1 div 0", "Infinity")]
		[InlineData("'10' > '9'", "true")]
		[InlineData("'10' = '10.0' or 10 != '10.0'", "false")]
		[InlineData("/data/r/x = 'r1' and boolean(/data/r) and not(/data/none)", "true")]
		[InlineData("count(/data/r) + sum(/data/r/n) + /data/a", "9")]
		[InlineData("/data/r[x = 'r1']/n * 10 + /data/r[1]/n", "41")]
		[InlineData("if(/data/a > 1, concat('a', 'b', 1), 'no')", "ab1")]
		[InlineData("selected('fire water', 'water') and count-selected('a b c') = 3", "true")]
		[InlineData("coalesce(/data/none, '', 'x')", "x")]
		[InlineData("round(2.5) * 10 + int(-3.7)", "27")]
		[InlineData("concat(substr('abcdef', 1, 3), string-length('héllo'), substring('abc', 2))", "bc5bc")]
		[InlineData("join('-', /data/r/x)", "r0-r1")]
		[InlineData("/data/r/x", "r0 r1")]
		[InlineData("date('2024-03-01') - date('2024-02-28')", "2")]
		[InlineData("format-date(date('2024-03-05'), '%d/%m/%Y')", "05/03/2024")]
		[InlineData("REGEX('AB-12', '^[A-Z]+-[0-9]+$')", "true")]
		public void Evaluates(string xpath, string expected) => Assert.Equal(expected, Eval(xpath));

		[Theory]
		[InlineData("1 +")]
		[InlineData("concat('a',")]
		[InlineData("'unclosed")]
		[InlineData("/data/[1]")]
		public void MalformedFormulaIsASyntaxError(string xpath) => Assert.Throws<XPathSyntaxException>(() => new XPathConditional(xpath));

		[Fact]
		public void VariablesResolveInOrderAndHotDataIsReadFresh()
		{
			// GetChild index 1 is 0-based, so the context node is the second r row, with n 4 and x
			// 'r1'.
			var row1 = new EvaluationContext(Data.GetRoot().GetChild("r", 1).GetRef());
			row1.BuiltInValues["x"] = "builtin";
			row1.BuiltInValues["STEP-CURRENT"] = "review";
			row1.BuiltInValues["PARAM1"] = "p1";
			AppConfig.GlobalValues["lastInspector"] = "Jo";
			// Globals set on AppConfig reach the context only through this refresh, so it must
			// follow the assignment.
			row1.RefreshGlobalValues();
			Assert.Equal("r1 4 top", Eval("concat($x, ' ', ../r[2]/n, ' ', /data/x)", row1));
			Assert.Equal("p1 p1 Jo true", Eval("concat($PARAM1, ' ', PARAM1(), ' ', $lastInspector, ' ', STEP-ISCURRENT('Review'))", row1));
			var child = new EvaluationContext(row1, Data.GetRoot().GetRef());
			// The child sits at /data, and its own variable x wins over the root's x child 'top',
			// giving 7 + 1 = 8.
			child.SetVariable("x", 7);
			Assert.Equal("8", Eval("$x + 1", child));
			Assert.Throws<XPathException>(() => Eval("$nothing", child));
			Assert.Throws<XPathException>(() => Eval("nothing(1)", child));
			var hot = XPathParseTool.ParseXPath("concat(format-date(IMGDATE('photo'), '%Y'), IMGDATE('other'))");
			EvaluationContext.InitHotData("photo");
			EvaluationContext.SetHotData(HotDataType.ImgDate, new DateTime(2024, 5, 1));
			Assert.Equal("2024", XPathFuncExpr.ToString(hot.Eval(Data, child), true));
			// The same parsed expression gives the new year, so hot data is read on each
			// evaluation, not kept in the expression.
			EvaluationContext.SetHotData(HotDataType.ImgDate, new DateTime(2025, 5, 1));
			Assert.Equal("2025", XPathFuncExpr.ToString(hot.Eval(Data, child), true));
			EvaluationContext.ClearHotData();
		}

		/// <summary>
		/// DSAVG gives 4 while DSSUM is 8 and DSCOUNT is 3, so the average is not taken over every
		/// row. In the Hull case the result is the -1 passed as the third argument.
		/// </summary>
		[Theory]
		[InlineData("DSCOUNT('sites')", "3")]
		[InlineData("DSSUM('sites', 'Visits')", "8")]
		[InlineData("DSMAX('sites', 'Visits')", "5")]
		[InlineData("DSMIN('sites', 4)", "3")]
		[InlineData("DSAVG('sites', 'Visits')", "4")]
		[InlineData("DSFIRST('sites', 'Town', 'none', \"Status = 'Open'\")", "Leeds")]
		[InlineData("DSLAST('51735173-0000-0000-0000-000000000001', 'Site', '', 'Visits > 2')", "York 1")]
		[InlineData("DSCOUNT('sites', 'Id', 0, \"{{[2]}} = 'Leeds'\")", "2")]
		[InlineData("DSMAX('sites', 'Visits', -1, \"Town = 'Hull'\")", "-1")]
		public void DataSourceAggregates(string xpath, string expected) => Assert.Equal(expected, Eval(xpath));

		[Fact]
		public void PopulateCastsToTheTemplateAndIgnoresUnknownNodes()
		{
			var root = new TreeElement("data");
			foreach (var (name, type) in new[] { ("n", Constants.DATATYPE_INT), ("d", Constants.DATATYPE_DATE), ("old", Constants.DATATYPE_INT), ("keep", Constants.DATATYPE_TEXT) })
				root.AddChild(new TreeElement(name) { DataType = type });
			root.GetChild("keep", 0).SetValue(new StringData("default"));
			var row = new TreeElement("row", TreeReference.IndexTemplate);
			row.AddChild(new TreeElement("q") { DataType = Constants.DATATYPE_DECIMAL });
			root.AddChild(row);
			root.Populate(XFormParser.RestoreDataModel("<data ver='2'><n>7</n><d>2024-02-29</d><old>abc</old><row><q>1.5</q></row><gone>x</gone><row><q>2</q></row></data>", null).GetRoot(), null);
			Assert.Equal(7L, Assert.IsType<IntegerData>(root.GetChild("n", 0).GetValue()).Value);
			Assert.Equal(new DateTime(2024, 2, 29), Assert.IsType<DateData>(root.GetChild("d", 0).GetValue()).Value);
			// 'abc' cannot be cast to int, so old keeps it as StringData, while keep, absent from
			// the saved data, keeps its default.
			Assert.Equal("abc", Assert.IsType<StringData>(root.GetChild("old", 0).GetValue()).Value);
			Assert.Equal("default", root.GetChild("keep", 0).GetValue().Value);
			Assert.Equal(2.0, Assert.IsType<DecimalData>(root.GetChild("row", 1).GetChild("q", 0).GetValue()).Value);
			Assert.Null(root.GetChild("gone", 0));
			Assert.NotNull(root.GetChild("row", TreeReference.IndexTemplate));
			Assert.Equal("2", root.GetAttributeValue(null, "ver"));
		}
	}
}
