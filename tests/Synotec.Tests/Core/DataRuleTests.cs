using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NRosa.Core.Model.Data;
using Synotec.Common;
using Synotec.Common.Utils;
using Xunit;

namespace Synotec.Tests.Core
{
	public class DataRuleTests
	{
		static RowData Row(params string[] cells) => new RowData { Data = cells.ToList() };

		static List<string> Keys(IEnumerable<RowData> rows) => rows.Select(r => r.GetValue()).ToList();

		[Fact]
		public void RowsAreTheSameRowWhenTheirKeyCellIs()
		{
			Assert.Equal(Row("k1", "a"), Row("k1", "b"));
			Assert.NotEqual(Row("k1"), Row("K1"));
			Assert.Single(new HashSet<RowData> { Row("k1", "a"), Row("k1", "b") });
			Assert.Equal(2, new HashSet<RowData> { Row(null, "a"), Row("k", "a") }.Count);
		}

		[Fact]
		public void TextSearchMatchesAtWordStartsOfTheSearchedColumnsOnly()
		{
			var row = Row("Green apple", "x,Pear", "kiwi");
			Assert.True(row.MatchesText("app", null));
			Assert.True(row.MatchesText("pear", null));
			Assert.False(row.MatchesText("pple", null));
			Assert.False(row.MatchesText("kiwi", new List<int> { 0, 1, 7 }));
			Assert.True(row.MatchesText("", new List<int>()));
			// the gallery and table widgets pass the text as typed
			Assert.True(row.MatchesText("Apple", null));
			var regex = new Regex("(gr|pe)", RegexOptions.IgnoreCase);
			Assert.Equal(2, row.RegexMatches(regex, null).Count);
			Assert.False(row.MatchesRegex(regex, new List<int> { 2 }));
		}

		[Fact]
		public void CellValuesReadAsNumbersDatesAndPositions()
		{
			Assert.Equal(-1234.5, RowData.ValueAsNum("-1234.5", ItemDataType.Number, 0));
			Assert.Equal(7, RowData.ValueAsNum("12,5", ItemDataType.Number, 7));
			Assert.Equal(7, RowData.ValueAsNum("", ItemDataType.String, 7));
			Assert.Equal(new DateTime(2024, 3, 1, 10, 30, 0).Ticks, RowData.ValueAsNum("2024-03-01 10:30", ItemDataType.DateTime, 0));
			Assert.Equal(7, RowData.ValueAsNum("soon", ItemDataType.DateTime, 7));

			var pos = Row("k", "-33.8688 151.2093 58 5").ToGeoPosition(1);
			Assert.Equal((-33.8688, 151.2093, 58d, 5d), (pos.Latitude, pos.Longitude, pos.Altitude, pos.Accuracy));
			Assert.Null(Row("k", "somewhere").ToGeoPosition(1));
			Assert.Null(Row("k").ToGeoPosition(3));
		}

		[Fact]
		public void GeoAnswersReadBackAsTheFormWritesThem()
		{
			var written = new GeoPointData(new GeoPosition { Latitude = -33.5, Longitude = 151.25, Altitude = 12, Accuracy = 4.5, Heading = 270 },
				new GeoAddress { SubThoroughFare = "10", ThoroughFare = "George St", Locality = "Sydney", PostalCode = "2000", CountryISO = "AU" });
			var text = (string)written.Uncast().Value;
			var pos = text.ToGeoPosition();
			Assert.Equal((-33.5, 151.25, 12d, 4.5, 270d), (pos.Latitude, pos.Longitude, pos.Altitude, pos.Accuracy, pos.Heading));
			var address = text.ToGeoAddress();
			Assert.Equal(("10", "George St", "Sydney", "2000", "AU"), (address.SubThoroughFare, address.ThoroughFare, address.Locality, address.PostalCode, address.CountryISO));
			Assert.Null("-33.5 151.25".ToGeoAddress());
		}

		[Fact]
		public void DistanceIsTheGreatCircleInKilometres()
		{
			var london = new GeoPosition { Latitude = 51.5074, Longitude = -0.1278 };
			var paris = new GeoPosition { Latitude = 48.8566, Longitude = 2.3522 };
			Assert.InRange(GeoUtils.DistanceTo(london, paris), 343, 344.5);
			Assert.InRange(GeoUtils.DistanceTo(new GeoPosition { Latitude = 0, Longitude = 179.5 }, new GeoPosition { Latitude = 0, Longitude = -179.5 }), 111, 111.4);
			Assert.Equal(0, GeoUtils.DistanceTo(paris, paris), 6);
		}

		[Fact]
		public void SortingComparesEachColumnByItsTypeAndKeepsTies()
		{
			var headers = new List<HeaderConfig>
			{
				new HeaderConfig { Name = "Key" },
				new HeaderConfig { Name = "Qty", DataType = ItemDataType.Number },
				new HeaderConfig { Name = "Due", DataType = ItemDataType.DateTime },
			};
			var rows = new List<RowData>
			{
				Row("b", "10", "02/01/2024"), Row("A", "9", "01/02/2024"), Row("c", "10", "03/01/2024"), Row("d", "", "31/12/2023"),
			};
			SortBy(rows, headers, (1, RowSortType.Asc));
			Assert.Equal(new[] { "d", "A", "b", "c" }, Keys(rows));
			SortBy(rows, headers, (1, RowSortType.Desc), (0, RowSortType.Desc));
			Assert.Equal(new[] { "c", "b", "A", "d" }, Keys(rows));
			SortBy(rows, headers, (0, RowSortType.Asc));
			Assert.Equal(new[] { "A", "b", "c", "d" }, Keys(rows));
			rows.FastSort(headers, new List<RowSortOrder> { new RowSortOrder { Header = 2, Type = RowSortType.Asc } }, "dd/MM/yyyy");
			Assert.Equal(new[] { "d", "b", "c", "A" }, Keys(rows));
			SortBy(rows, headers, (0, RowSortType.None));
			Assert.Equal(new[] { "d", "b", "c", "A" }, Keys(rows));
		}

		static void SortBy(List<RowData> rows, List<HeaderConfig> headers, params (int col, RowSortType type)[] orders) =>
			rows.FastSort(headers, orders.Select(o => new RowSortOrder { Header = o.col, Type = o.type }).ToList());

		[Fact]
		public void FilteringKeepsRowsPassingEveryFilterOncePerValue()
		{
			var headers = new List<HeaderConfig> { new HeaderConfig { Name = "Code" }, new HeaderConfig { Name = "Kind" }, new HeaderConfig { Name = "Qty", DataType = ItemDataType.Number } };
			var rows = new List<RowData> { Row("a", "Fruit", "5"), Row("b", "fruit", "50"), Row("a", "Fruit", "6"), Row("c", "Nut", "8"), Row("d", "Fruit", "x") };
			var filters = new List<RowFormula>
			{
				new RowFormula { Header = 1, FilterType = RowFilterType.EQUALS, DataValue = "FRUIT" },
				new RowFormula { Header = 2, HeaderType = ItemDataType.Number, FilterType = RowFilterType.LESS_THAN, DataValue = "10" },
			};
			Assert.Equal(new[] { "a" }, Keys(rows.FilterAndDistinct(filters, headers)));
			Assert.Equal(new[] { "a", "c" }, Keys(rows.FilterAndDistinct(filters, headers, new List<string> { "c" })));
			Assert.Equal(new[] { "b", "c", "d" }, Keys(rows.FilterAndDistinct(null, headers, previousAnswersToFilter: new HashSet<string> { "a" })));
			Assert.Equal(new[] { "a", "b", "c" }, Keys(rows.FilterAndDistinct(null, headers, valueColumn: 1)));
			filters[0] = new RowFormula { Header = 1, FilterType = RowFilterType.IN, DataValues = new List<string> { "veg", "nut" } };
			Assert.Equal(new[] { "c" }, Keys(rows.FilterAndDistinct(filters, headers)));
		}

		[Fact]
		public void PlaceholdersUrlsAndScreenParametersParse()
		{
			var headers = new List<HeaderConfig> { new HeaderConfig { Name = "Code" }, new HeaderConfig { Name = "Full Name" } };
			Assert.Equal(3, SharedUtils.ParseIndex("3"));
			Assert.Equal(1, SharedUtils.ParseIndex("[full name]", headers));
			Assert.Equal(-1, SharedUtils.ParseIndex("Other", headers));
			Assert.Equal(-1, SharedUtils.ParseIndex("Code"));

			var ftp = "ftp://joe:p%40ss@files.example.com/in/a@b.txt".GetUrlAndCredentials();
			Assert.Equal(("joe", "p@ss", "ftp://files.example.com/in/a@b.txt", true), (ftp.Username, ftp.Password, ftp.CleanUrl, ftp.IsFtp));
			Assert.Null("https://example.com/a@b".GetUrlAndCredentials().Username);

			var kv = SharedUtils.ParseKeyValuesForScreenParams("site=North%20Hill&code=a%3Db&empty=&&flag");
			Assert.Equal(new[] { "site=North Hill", "code=a=b", "empty=", "flag=" }, kv.Select(k => k.Key + "=" + k.Val));
			Assert.Equal("v 1", "app://open?x=v+1".GetUrlQueryParams().Single().Val);
		}
	}
}
