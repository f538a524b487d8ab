/*
 * Exercises the app's formula, template and utility entry points by calling them directly. S1
 * evaluates row formulas and XPath expressions against a hand-built header list and rows, with no
 * sign-in. S2 signs in through an AppRun, writes a form's element list and submission XML into the
 * app's file system, and fills a template from that entry. S3 checks the support-login parser,
 * number formatting, partial numeric input, colour and date helpers, escaping and a distance
 * conversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NRosa.Core.Model.Condition;
using NRosa.Core.Model.Data;
using NRosa.Xpath;
using Synotec.Common;
using Synotec.Common.ServiceModel.Screens;
using Synotec.Common.Utils;
using Synotec.Mobile;
using Synotec.Mobile.Models;
using Xunit;

namespace Synotec.Tests.Jobs
{
	/// <summary>S1-S3: the formula, template and utility calls the app's code makes, through their own entry points.</summary>
	public class FormulaTests
	{
		/// <summary>
		/// Cells are matched by position, so index 0 is Id, 1 is Site, 2 is Town and 3 is Visits,
		/// the only column typed as a number.
		/// </summary>
		static readonly List<HeaderConfig> Headers = new List<HeaderConfig>
		{
			new HeaderConfig { Name = "Id" }, new HeaderConfig { Name = "Site" }, new HeaderConfig { Name = "Town" },
			new HeaderConfig { Name = "Visits", DataType = ItemDataType.Number },
		};

		/// <summary>
		/// Builds a row whose cells line up with Headers by position.
		/// </summary>
		static RowData Row(params string[] cells) => new RowData { Data = cells.ToList() };

		[Fact]
		public void S1_RowFormulasAndTextAreFilledFromTheRow()
		{
			var york = Row("S02", "York pump station 1", "York", "12");
			var leeds = Row("S01", "Leeds pump station 1", "Leeds", "3");
			// The formula names Town by its header and Visits by index. The York row, with 12
			// visits, satisfies both parts. The Leeds row, with 3 visits, fails both.
			var busy = new RowFormula("{{Town}} = 'York' and {{this[3]}} > 10", FormulaPlaceholderType.This, Headers);
			Assert.True(busy.IsTrue(york, Headers));
			Assert.False(busy.IsTrue(leeds, Headers));

			Assert.Equal("York pump station 1 (12 visits)", new EvaluationContext().EvalText("{{this[1]}} ({{this[3]}} visits)", york, Headers));
			// Both placeholders resolve to column indexes: the named Town to 2 and this[3] to 3.
			// The expected list has 3 first.
			Assert.Equal(new List<int> { 3, 2 }, FormulaUtils.GetColumnBinds("{{Town}} = 'York' and {{this[3]}} > 10", FormulaPlaceholderType.This, Headers));
			// Only named placeholders count as data names. The this[1] column reference is left
			// out.
			Assert.Equal(new List<string> { "visits", "rate" }, FormulaUtils.GetDataNamesInExpr("{{visits}} * {{rate}} + {{this[1]}}"));

			var ec = new EvaluationContext();
			// Expressions evaluate to text, so (2 + 3) * 3 comes back as "15".
			Assert.Equal("15", ec.EvalExpression("(2 + 3) * 3"));
			Assert.True(ec.EvalExpressionBool("string-length('abc') = 3"));
			// A malformed expression throws an XPathException whose message starts with a fixed
			// prefix followed by the formula. With failSilent, the same input yields false
			// instead.
			var broken = Assert.Throws<XPathException>(() => ec.EvalExpression("concat('a',"));
			Assert.StartsWith("Invalid or poorly formed formula: concat('a',", broken.Message);
			Assert.False(ec.EvalExpressionBool("concat('a',", failSilent: true));
		}

		[Fact]
		public void S2_TemplatesFillAnswersRepeatsHiddenBlocksAndBuiltIns()
		{
			// Signs in first, because the form screen is looked up among the downloaded screens
			// and the template's user and organisation built-ins are filled from the signed-in
			// account.
			using var run = new AppRun();
			run.Run("type LoginIdBox alice@example.com", "tap Next", "type PasswordBox password1", "tap Sign in");
			var screen = Screen.GetAll<FormScreen>(ScreenType.Form, false).First(s => s.Name == "Site inspection");
			// the element list the server sends with the form names its repeat
			AppConfig.FileSystem.FileWriteText(screen.ElementsJsvPath, "[{DataName:grid,ElementType:RepeatGroup}]", false);
			// The XML written next holds two grid instances, which the repeat block below emits
			// once each.
			var entry = new FormEntry { Id = Guid.NewGuid(), FormId = screen.Id, FormScreen = screen };
			AppConfig.FileSystem.FileWriteText(entry.SubmissionXmlPath,
				"<data><p1><inspector>Jo</inspector><visits>3</visits></p1><p2><grid><item>Pump</item><qty>2</qty></grid><grid><item>Valve</item><qty>5</qty></grid></p2></data>", AppConfig.UseEncryption);

			// InitContext binds the helper to this entry's answers before any placeholder is
			// replaced.
			var helper = new FormulaHelper().InitContext(entry);
			// {{%...}} are built-ins and {{name}} are answers. The REPEATSTART..REPEATEND body is
			// copied per grid instance. The HIDEIFSTART body is dropped while its condition holds
			// (3 > 2, so "few visits" vanishes). {{((...))}} is arithmetic (3 * 10 = 30), and
			// {*...*} yields literal double braces.
			var text = helper.ReplaceAllPlaceholders("{{%ORGNAME}} for {{%USERFIRSTNAME}}: {{inspector}} made {{visits}} visits."
				+ "{{!REPEATSTART}} [{{item}} x{{qty}}]{{!REPEATEND}}"
				+ "{{!HIDEIFSTART({{visits}} > 2)}} few visits{{!HIDEIFEND}}"
				+ " Cost {{(({{visits}} * 10))}} {*{literal}*} #{{%ENTRYGUID}}");
			// In the interpolated string, doubled braces yield {{literal}}. The entry Guid appears
			// in N format: 32 hex digits without hyphens.
			Assert.Equal($"Acme Field Services for Alice: Jo made 3 visits. [Pump x2] [Valve x5] Cost 30 {{{{literal}}}} #{entry.Id:N}", text);

			// Validity is checked with placeholders in place, and a trailing operator is rejected.
			Assert.True(FormulaHelper.IsValidFormula("{{visits}} + 5 > 20"));
			Assert.False(FormulaHelper.IsValidFormula("{{visits}} +"));
			// Only double braces count as a placeholder.
			Assert.True(FormulaHelper.ContainsPlaceholders("a {{b}}"));
			Assert.False(FormulaHelper.ContainsPlaceholders("a {b}"));

			// The GeoPoint value has latitude, longitude and two further numbers. The map URL
			// keeps only the first two.
			var point = new FormAnswer { Type = FormElementType.GeoPoint, Value = "53.9512 -1.07319 20 5" };
			Assert.Equal($"{run.ApiUrl}staticmap?AccessKey={ServiceAccess.MakeAccessKey(1001)}&Latitude=53.9512&Longitude=-1.07319", point.GetStaticMapImageUrl());
		}

		[Fact]
		public void S3_UtilityCallsParseFormatAndConvert()
		{
			// The string is split on plus signs into a Guid, provider id, user id, a mode word, a
			// URL field, nav: and val: flags, an optional Screen: Guid, and the PIN last. The PIN
			// comes back through the out parameter, and the "upload" mode sets UploadFormForReal.
			var support = SupportLogin.FromSupportLoginString("5f0c1a2b-3c4d-4e5f-8a9b-0c1d2e3f4a5b+1001+2+upload+https://x.example/a+nav:true+val:true+Screen:0f8fad5b-d9cb-469f-a165-70867728950e+246810", out var pin);
			Assert.Equal(("246810", 1001, 2, true, true, true), (pin, support.ProviderId, support.UserId, support.UploadFormForReal, support.AlwaysShowFormNavButtons, support.DisableFormValidation));
			Assert.Equal(Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e"), support.StartScreen);
			Assert.False(SupportLogin.IsSupportLoginString("alice@example.com"));
			// A first field that isn't a Guid makes the parse return null.
			Assert.Null(SupportLogin.FromSupportLoginString("not-a-guid+1001+2+view+u+246810", out _));

			// With the invariant culture, 1234.5 comes out with two decimals and no group
			// separator.
			Assert.Equal("1234.50", NumberFormatter.Format(1234.5, 1, 10, 2, 2, CultureInfo.InvariantCulture));
			// Partial input allows a sign and a trailing point, as while typing, but not more
			// decimals than the limit of 2.
			Assert.True(NumericValidationHelper.IsValidPartialDecimal("-12.", 2));
			Assert.False(NumericValidationHelper.IsValidPartialDecimal("1.234", 2));
			Assert.False(NumericValidationHelper.IsValidPartialInteger("1.5"));

			// White counts as light, while the dark blue does not.
			Assert.True("#FFFFFF".IsLightColor());
			Assert.False("#1E5AA8".IsLightColor());
			Assert.True(new DateTime(2026, 3, 4, 10, 0, 0).EqualsToTheDay(new DateTime(2026, 3, 4, 23, 59, 0)));
			Assert.Equal(new DateTime(2026, 3, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 3, 17, 8, 0, 0, DateTimeKind.Utc).ToFirstOfMonthUTC());
			// A moment an hour ahead has not happened yet.
			Assert.False(DateTime.UtcNow.AddHours(1).HasHappened());

			const string text = "line 1\nsaid \"hi\"\t\\";
			// Escape followed by Unescape restores newline, quote, tab and backslash exactly.
			Assert.Equal(text, text.Escape().Unescape());
			// 111.32 km comes out as one degree of latitude, compared to two decimal places.
			Assert.Equal(1, MappingUtils.KilometersToLatitudeDegrees(111.32), 2);
		}
	}
}
