using System;
using System.Windows.Forms;
using CSV_Reader;

namespace Example
{
  /// <summary>
  /// Shows a ListView sorted by the clicked column, one column for each sort type that compares values.
  /// </summary>
  static class Program
  {
    /// <summary>
    /// Windows Forms expects its UI thread to run in a single-threaded COM apartment.
    /// </summary>
    [STAThread]
    static void Main()
    {
      // With ShowGroups on, the sorter would group the items by the sorted column.
      ListView listView = new ListView { View = View.Details, ShowGroups = false, Dock = DockStyle.Fill };
      // The headers follow the order of the sort types given to the sorter below, so each type
      // applies to the column at the same index.
      foreach (string header in new[] { "Name", "Number", "Date", "Reversed", "Mix", "Size" })
      {
        listView.Columns.Add(header, 100);
      }
      listView.Items.Add(new ListViewItem(new[] { "pear", "10", "2024-03-01", "cab", "12", "2 MB" }));
      listView.Items.Add(new ListViewItem(new[] { "Apple", "9.5", "2023-12-24", "abc", "b", "900 byte(s)" }));
      listView.Items.Add(new ListViewItem(new[] { "fig", "-3", "2024-01-15", "bca", "3", "1.5 KB" }));
      listView.Items.Add(new ListViewItem(new[] { "banana", "100", "", "acb", "a", "1 GB" }));

      Form form = new Form { Text = "ListViewColumnSorter example", Width = 640, Height = 240 };
      form.Controls.Add(listView);
      // Attached once the form loads: on Mono a ListView whose handle is made before its form shows has no header.
      form.Load += (sender, e) => new ListViewColumnSorter(listView, true, SortColumnTypes.StringType, SortColumnTypes.NumberType,
        SortColumnTypes.DateType, SortColumnTypes.StringInvertType, SortColumnTypes.NumberStringMix, SortColumnTypes.ByteSize);
      Application.Run(form);
    }
  }
}
