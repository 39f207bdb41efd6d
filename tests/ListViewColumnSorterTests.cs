/*
 * These tests drive ListViewColumnSorter through a real ListView. MakeListView builds the view
 * with its handle created, and the sorter is attached either by the constructor that takes the
 * view and one type per column, or by setting its members and assigning ListViewItemSorter. The
 * results are read back through Column after header clicks, SortNow or ListView.Sort. Other tests
 * call Compare directly on loose ListViewItems to pin down the fallback rules, the one-based
 * SetColType, the header-image calls and FileSizeToString.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CSV_Reader.Tests
{
  /// <summary>
  /// A ListView whose header clicks can be raised from a test.
  /// </summary>
  public class ClickableListView : ListView
  {
    /// <summary>
    /// Calls the protected OnColumnClick, so a test goes through the same handler a real header
    /// click reaches without sending a window message.
    /// </summary>
    public void ClickColumn(int column)
    {
      OnColumnClick(new ColumnClickEventArgs(column));
    }
  }

  public class ListViewColumnSorterTests
  {
    /// <summary>
    /// Makes a Details ListView without groups, one column a cell of the first row, with its handle
    /// created as when it is shown (Mono's ListView sorts only then).
    /// </summary>
    private static ClickableListView MakeListView(params string[][] rows)
    {
      ClickableListView listView = new ClickableListView { View = View.Details, ShowGroups = false };
      // The column count comes from the first row, so at least one row must be passed, or rows[0]
      // throws.
      for (int i = 0; i < rows[0].Length; i++)
      {
        listView.Columns.Add("Column" + i);
      }
      foreach (string[] row in rows)
      {
        listView.Items.Add(new ListViewItem(row));
      }
      listView.CreateControl();
      return listView;
    }

    /// <summary>
    /// The texts of one column, in the order of the items.
    /// </summary>
    private static string[] Column(ListView listView, int column)
    {
      // SubItems[column] throws for a row with fewer cells, so every row in these tests has the
      // same length.
      return listView.Items.Cast<ListViewItem>().Select(item => item.SubItems[column].Text).ToArray();
    }

    [Fact]
    public void ClickSortsAscendingThenDescendingAndByteSizeDescendingFirst()
    {
      ClickableListView listView = MakeListView(new[] { "2 MB", "b", "y" }, new[] { "900 byte(s)", "c", "z" }, new[] { "1 GB", "a", "x" });
      ListViewColumnSorter sorter = new ListViewColumnSorter(listView, true, SortColumnTypes.ByteSize, SortColumnTypes.StringType);

      // The first click on a ByteSize column puts the largest size first, while the first click on
      // the StringType column below sorts ascending; a second click reverses either one.
      listView.ClickColumn(0);
      Assert.Equal(new[] { "1 GB", "2 MB", "900 byte(s)" }, Column(listView, 0));
      listView.ClickColumn(0);
      Assert.Equal(new[] { "900 byte(s)", "2 MB", "1 GB" }, Column(listView, 0));
      listView.ClickColumn(1);
      Assert.Equal(new[] { "a", "b", "c" }, Column(listView, 1));
      listView.ClickColumn(1);
      Assert.Equal(new[] { "c", "b", "a" }, Column(listView, 1));
      listView.ClickColumn(2); // past the configured types: sorts as text
      Assert.Equal(new[] { "x", "y", "z" }, Column(listView, 2));
      // SelectedColumn follows the last clicked column, even one with no configured type.
      Assert.Equal(2, sorter.SelectedColumn);
      Assert.Same(sorter, listView.ListViewItemSorter);
    }

    [Fact]
    public void EachColumnTypeComparesItsValuesAsAPlainComparer()
    {
      ListView listView = MakeListView(
        new[] { "b", "10", "2024-10-01", "ab", "10", "2 MB" },
        new[] { "C", "9", "2024-9-30", "ba", "9.5", "1.5 KB" },
        new[] { "a", "100", "2023-12-24", "ca", "x", "1 GB" },
        new[] { "D", "-3", "2024-1-5", "cb", "-2", "900 byte(s)" });
      // With no view given, the types are set by hand, listed in column order 0 to 5.
      ListViewColumnSorter sorter = new ListViewColumnSorter();
      sorter.SetCols(6);
      sorter.SetColType(SortColumnTypes.StringType, SortColumnTypes.NumberType, SortColumnTypes.DateType,
        SortColumnTypes.StringInvertType, SortColumnTypes.NumberStringMix, SortColumnTypes.ByteSize);
      // Order must be set here, since a sorter with no order compares every pair equal.
      sorter.Order = SortOrder.Ascending;
      listView.ListViewItemSorter = sorter;
      // Worked cases: numbers sort as values, so "9" comes before "10". Dates are parsed, so
      // "2024-1-5" comes before "2024-9-30". StringInvertType compares the reversed text ("ab",
      // "ac", "ba", "bc"). NumberStringMix puts numbers before text such as "x". ByteSize scales
      // by unit: 900 bytes, then 1536 bytes, then 2 MB, then 1 GB. StringType ignores case.
      string[][] expected =
      {
        new[] { "a", "b", "C", "D" },
        new[] { "-3", "9", "10", "100" },
        new[] { "2023-12-24", "2024-1-5", "2024-9-30", "2024-10-01" },
        new[] { "ba", "ca", "ab", "cb" },
        new[] { "-2", "9.5", "10", "x" },
        new[] { "900 byte(s)", "1.5 KB", "2 MB", "1 GB" },
      };

      for (int column = 0; column < expected.Length; column++)
      {
        // Only SortColumn changes between passes, so Order stays Ascending for every column.
        sorter.SortColumn = column;
        listView.Sort();
        Assert.Equal(expected[column], Column(listView, column));
      }
    }

    [Fact]
    public void SortNowSortsAndADisabledSorterKeepsTheOrder()
    {
      ListView listView = MakeListView(new[] { "b" }, new[] { "c" }, new[] { "a" });
      ListViewColumnSorter sorter = new ListViewColumnSorter(listView, true, SortColumnTypes.StringType);

      sorter.SortNow(0);
      Assert.Equal(new[] { "a", "b", "c" }, Column(listView, 0));
      // SortNow without an argument sorts the same column again with the order reversed.
      sorter.SortNow();
      Assert.Equal(new[] { "c", "b", "a" }, Column(listView, 0));
      sorter.Disable();
      // While disabled, SortNow leaves the items as they are; after Enable, the test expects a
      // plain Sort to give ascending order again.
      sorter.SortNow();
      Assert.False(sorter.Enabled);
      Assert.Equal(new[] { "c", "b", "a" }, Column(listView, 0));
      sorter.Enable();
      listView.Sort();
      Assert.Equal(new[] { "a", "b", "c" }, Column(listView, 0));
    }

    [Fact]
    public void ShowGroupsGroupsTheItemsByTheSortedColumn()
    {
      ListView listView = MakeListView(new[] { "a", "x" }, new[] { "b", "y" }, new[] { "c", "x" });
      listView.ShowGroups = true;
      ListViewColumnSorter sorter = new ListViewColumnSorter(listView, true, SortColumnTypes.StringType, SortColumnTypes.StringType);

      sorter.SortNow(1);

      // One group is made for each distinct value of the sorted column, and the items inside a
      // group keep the sorted order.
      Assert.Equal(new[] { "x", "y" }, listView.Groups.Cast<ListViewGroup>().Select(group => group.Header).ToArray());
      Assert.Equal(new[] { "a", "c" }, listView.Groups[0].Items.Cast<ListViewItem>().Select(item => item.Text).ToArray());
      Assert.Equal(new[] { "b" }, listView.Groups[1].Items.Cast<ListViewItem>().Select(item => item.Text).ToArray());
    }

    [Fact]
    public void TheSortedColumnTakesTheBackGroundSortColor()
    {
      ListView listView = MakeListView(new[] { "a", "2" }, new[] { "b", "1" });
      ListViewColumnSorter sorter = new ListViewColumnSorter(listView, true, SortColumnTypes.StringType, SortColumnTypes.NumberType);
      // BackGroundSortColor is applied only while UseBackGroundColor is on; the other columns keep
      // SystemColors.Window.
      sorter.UseBackGroundColor = true;
      sorter.BackGroundSortColor = Color.LightBlue;

      sorter.SortNow(1);

      foreach (ListViewItem item in listView.Items)
      {
        Assert.Equal(SystemColors.Window, item.SubItems[0].BackColor);
        Assert.Equal(Color.LightBlue, item.SubItems[1].BackColor);
      }
    }

    [Fact]
    public void TheTotalsLineStaysInPlaceUnlessSortTotalLine()
    {
      ListView listView = MakeListView(new[] { "x" }, new[] { "z" }, new[] { "y" }, new[] { "TOTALS" });
      ListViewColumnSorter sorter = new ListViewColumnSorter(listView, true, SortColumnTypes.StringType);

      sorter.SortNow(0);
      // The "TOTALS" row stays last whatever the order. Once SortTotalLine is set, it is sorted as
      // plain text and lands first, because "T" comes before "x" when case is ignored.
      Assert.Equal(new[] { "x", "y", "z", "TOTALS" }, Column(listView, 0));
      sorter.SortTotalLine = true;
      listView.Sort();
      Assert.Equal(new[] { "TOTALS", "x", "y", "z" }, Column(listView, 0));
    }

    [Fact]
    public void AnOverrideColumnRaisesOverrideColumnClickedAndSortsNothing()
    {
      ClickableListView listView = MakeListView(new[] { "b", "2" }, new[] { "a", "1" });
      ListViewColumnSorter sorter = new ListViewColumnSorter(listView, true, SortColumnTypes.StringType, SortColumnTypes.Override);
      string raised = "";
      // Each click on an Override column still flips Order and reports it through this event, but
      // the item order is left unchanged.
      sorter.OverrideColumnClicked += (column, order) => raised += column + " " + order + ";";

      listView.ClickColumn(1);
      listView.ClickColumn(1);

      Assert.Equal("1 Ascending;1 Descending;", raised);
      Assert.Equal(new[] { "2", "1" }, Column(listView, 1));
    }

    [Fact]
    public void ADeferredColumnIsComparedByDeferredCompare()
    {
      ListView listView = MakeListView(new[] { "ccc" }, new[] { "a" }, new[] { "bb" });
      ListViewColumnSorter sorter = new ListViewColumnSorter(listView, true, SortColumnTypes.Deferred);
      // DeferredCompare receives the column and both items. Subtracting x's length from y's puts
      // the longer text first even though the order is ascending.
      sorter.DeferredCompare = (column, x, y) => y.SubItems[column].Text.Length - x.SubItems[column].Text.Length;

      sorter.SortNow(0);

      Assert.Equal(new[] { "ccc", "bb", "a" }, Column(listView, 0));
    }

    [Fact]
    public void HeaderArrowsAreSentToTheListView()
    {
      ListView listView = MakeListView(new[] { "a", "b" });
      ListViewColumnSorter sorter = new ListViewColumnSorter(listView, true, SortColumnTypes.StringType, SortColumnTypes.StringType);

      // Record.Exception returns null when nothing throws, so this test checks only that the
      // header-arrow calls succeed on an attached view.
      Assert.Null(Record.Exception(() =>
      {
        sorter.AddColumnHeaderImages();
        sorter.SetColSortImage(1, SortOrder.Descending);
        sorter.ClearAllSortImages();
      }));
    }

    [Fact]
    public void FileSizeToStringNamesTheUnit()
    {
      CultureInfo culture = Thread.CurrentThread.CurrentCulture;
      // The invariant culture makes the decimal separator a dot. The finally block puts the
      // thread's culture back so later tests are not affected.
      Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
      try
      {
        Assert.Equal("500 byte(s)", ListViewColumnSorter.FileSizeToString(500));
        // 1536 / 1024 = 1.5, printed with two decimals; values under 1024 keep the "byte(s)"
        // wording.
        Assert.Equal("1.50 KB", ListViewColumnSorter.FileSizeToString(1536));
        Assert.Equal("3.00 MB", ListViewColumnSorter.FileSizeToString(3L * 1048576));
        Assert.Equal("5.00 GB", ListViewColumnSorter.FileSizeToString(5L * 1073741824));
      }
      finally
      {
        Thread.CurrentThread.CurrentCulture = culture;
      }
    }

    /// <summary>
    /// Fallbacks: a number sorts before text it cannot parse, an empty date sorts before any date,
    /// and an unparsable date sorts after one. An unreadable size compares equal, and a Deferred
    /// column with no DeferredCompare compares equal.
    /// </summary>
    [Theory]
    [InlineData(SortColumnTypes.NumberType, "10", "abc", -1)]
    [InlineData(SortColumnTypes.DateType, "", "2024-01-01", -1)]
    [InlineData(SortColumnTypes.DateType, "2024-01-01", "", 1)]
    [InlineData(SortColumnTypes.DateType, "2024-01-01", "soon", -1)]
    [InlineData(SortColumnTypes.ByteSize, "lots", "1 KB", 0)]
    [InlineData(SortColumnTypes.Deferred, "a", "b", 0)]
    public void EachSortTypeFallsBack(SortColumnTypes type, string x, string y, int expected)
    {
      ListViewColumnSorter sorter = new ListViewColumnSorter(1) { Order = SortOrder.Ascending };
      // SetColType's column argument is one-based, so 1 sets the type of column 0, the column
      // Compare reads here.
      sorter.SetColType(1, type);

      Assert.Equal(expected, Math.Sign(sorter.Compare(new ListViewItem(x), new ListViewItem(y))));
    }

    [Fact]
    public void NoOrderAndAColumnPastTheCellsCompareEqual()
    {
      ListViewColumnSorter sorter = new ListViewColumnSorter(2);
      ListViewItem a = new ListViewItem("a"), b = new ListViewItem("b");

      Assert.Equal(0, sorter.Compare(a, b));
      sorter.Order = SortOrder.Ascending;
      sorter.SortColumn = 1;
      // SortColumn 1 lies past the single cell of each item, and Compare returns 0 rather than
      // throwing.
      Assert.Equal(0, sorter.Compare(a, b));
    }

    [Fact]
    public void SetColTypeIsOneBasedAndGrowsTheList()
    {
      ListViewColumnSorter sorter = new ListViewColumnSorter { Order = SortOrder.Ascending, SortColumn = 2 };

      // Setting column 3 grows the type list to three entries, so ColumnCount becomes 3 and
      // SortColumn 2 compares numerically: "9" before "10".
      sorter.SetColType(3, SortColumnTypes.NumberType);

      Assert.Equal(3, sorter.ColumnCount);
      Assert.True(sorter.Compare(new ListViewItem(new[] { "", "", "9" }), new ListViewItem(new[] { "", "", "10" })) < 0);
    }

    [Fact]
    public void HeaderImagesWithoutAListViewThrow()
    {
      ListViewColumnSorter sorter = new ListViewColumnSorter();

      // With no ListView attached, both header-image calls throw a plain Exception with the same
      // message.
      Assert.Equal("ListView control not set for ListViewColSorter!", Assert.Throws<Exception>(() => sorter.AddColumnHeaderImages()).Message);
      Assert.Equal("ListView control not set for ListViewColSorter!", Assert.Throws<Exception>(() => sorter.SetColSortImage(0, SortOrder.Ascending)).Message);
    }
  }
}
