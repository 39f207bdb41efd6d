using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Text.RegularExpressions;


namespace CSV_Reader
{
  /// <summary>
  /// Compares ListViewItems by the text of column columnToSort, choosing the comparison from that
  /// column's 0-based entry in coltypesCollection. Once attached as ListViewItemSorter, it also
  /// draws header arrows through Win32 messages and can handle ColumnClick itself.
  /// </summary>
  public class ListViewColumnSorter : IComparer, IDisposable
  {
    #region Local Members
    private static Regex isInt32 = new Regex(@"^[-]?\d+$");

    private static readonly string BYTES = "byte(s)";
    private static readonly string KB = "KB";
    private static readonly string MB = "MB";
    private static readonly string GB = "GB";
    /// <summary>
    /// Binary multiples: 1024, 1024² and 1024³. FormatToBytes and FileSizeToString both depend on
    /// them.
    /// </summary>
    public static readonly int KBSIZE = 1024;
    public static readonly int MBSIZE = 1048576;
    public static readonly int GBSIZE = 1073741824;

#region Win32 Routines necessary to render the sorting icons on the column headers.
    /// <summary>
    /// 0x1000 and 0x1200 are the list-view and header message bases; the added numbers select the
    /// specific message.
    /// </summary>
    private const int LVM_GETHEADER = 0x1000 + 31;
    private const int HDM_SETIMAGELIST = 0x1200 + 8;
    [DllImportAttribute("User32.dll", EntryPoint = "SendMessage")]
    private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
    private const int LVM_SETCOLUMN = 0x1000 + 26;
    private const int LVCF_FMT = 0x0001;
    private const int LVCFMT_RIGHT = 1;
    private const int LVCFMT_CENTER = 2;
    private const int LVCF_IMAGE = 0x0010;
    private const int LVCFMT_IMAGE = 0x0800;
    private const int LVCFMT_BITMAP_ON_RIGHT = 0x1000;
    /// <summary>
    /// Field order and packing must match the native LVCOLUMN, because the struct is passed by ref
    /// to SendMessage. Only the members up to iOrder are declared.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Auto)]
    private struct LVCOLUMN
    {
        public int mask;
        public int fmt;
        public int cx;
        public IntPtr pszText;
        public int cchTextMax;
        public int iSubItem;
        public int iImage;
        public int iOrder;
    };
    [DllImportAttribute("User32", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
    private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, ref LVCOLUMN lParam);
    /// <summary>
    /// Enumaration for the representation of the arrow type.
    /// </summary>
    enum ArrowType : int
    {
        /// <summary>
        /// These values double as indexes into SortingImgList. They must match the order in which
        /// AddColumnHeaderImages adds the images and the iImage numbers used in SetColSortImage.
        /// </summary>
        Transparent = 0,
        Ascending = 1,
        Descending = 2
    }

    [DllImportAttribute("User32.dll", EntryPoint = "SendMessage")]
    private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, IntPtr lParam);
#endregion

    private int columnToSort;
    private SortOrder orderOfSort;
    private CaseInsensitiveComparer objectCompare;
    private List<HitColumnHeader> coltypesCollection = new List<HitColumnHeader>();

    private Boolean sorterEnabled = false;
    private Boolean sortTotalLine = false;
    private String totalLineText = "TOTALS"; //acceptable only spaces

    private ListView listView;
    private Boolean useBackGroundColor = false;
    private Color backGroundSortColor = System.Drawing.Color.WhiteSmoke;
    private ImageList SortingImgList = new ImageList();
    public int SelectedColumn { get; set; }
    #endregion

    #region Constructor and Dispose
    /// <summary>
    /// Class constructor.  Initializes various elements
    /// </summary>
    public ListViewColumnSorter()
    {
      // Initialize the column to '0'.
      columnToSort = 0;
      // Initialize the sort order to 'none'
      orderOfSort = SortOrder.None;

      // Initialize the CaseInsensitiveComparer object
      objectCompare = new CaseInsensitiveComparer();

      // Clear column types and add default column
      coltypesCollection.Clear();
      // The default list holds a single StringType entry. Columns beyond it fall back to
      // StringType in Compare.
      coltypesCollection.Add(new HitColumnHeader(SortColumnTypes.StringType));

      //Set default column to StringType
      coltypesCollection[0].SortType = SortColumnTypes.StringType;

      // Sorter is active by default
      sorterEnabled = true;
    }

    /// <summary>
    /// Class constructor.  Initializes various elements
    /// </summary>
    /// <param name="iCols">The number of columns</param>
    public ListViewColumnSorter(Int32 iCols)
    {
      // Initialize the column to '0'.
      columnToSort = 0;

      // Initialize the sort order to 'none'
      orderOfSort = SortOrder.None;

      // Initialize the CaseInsensitiveComparer object
      objectCompare = new CaseInsensitiveComparer();

      // Clear column types and add default column
      SetCols(iCols);

      // Sorter is active by default
      sorterEnabled = true;
    }

    /// <summary>
    /// Class constructor.  Initializes various elements
    /// </summary>
    /// <param name="listViewControl">ListView control to be sorted</param>
    public ListViewColumnSorter(ListView listViewControl)
    {
      // Initialize the column to '0'.
      columnToSort = 0;

      // Initialize the sort order to 'none'
      orderOfSort = SortOrder.None;

      // Initialize the CaseInsensitiveComparer object
      objectCompare = new CaseInsensitiveComparer();

      // store the listview
      listView = listViewControl;

      //Set listView.ListViewItemSorter=me so we a treated as a sorter 
      listViewControl.ListViewItemSorter = this;

      // Add images to the header
      AddColumnHeaderImages();

      coltypesCollection.Clear();
      // Adds one StringType entry per column present now. Columns added later fall back to
      // StringType in Compare and ColumnClick.
      for (Int32 i = 0; i < listView.Columns.Count; i++)
      {
        coltypesCollection.Add(new HitColumnHeader(SortColumnTypes.StringType));
        coltypesCollection[i].SortType = SortColumnTypes.StringType;
      }

      // Sorter is active by default
      sorterEnabled = true;
    }

    /// <summary>
    /// Class constructor.  Initializes various elements
    /// </summary>
    /// <param name="listViewControl">ListView control to be sorted</param>
    /// <param name="attachColumnClickEventHandler">Indicates if the to handle the ColumnClick event</param>
    public ListViewColumnSorter(ListView listViewControl, Boolean attachColumnClickEventHandler)
    {
      // Initialize Sorter as inactive
      sorterEnabled = false;

      // Initialize the column to '0'.
      columnToSort = 0;

      // store the listview
      listView = listViewControl;

      // Set listView.ListViewItemSorter=me so we a treated as a sorter 
      listViewControl.ListViewItemSorter = this;

      // Initialize the sort order to 'none'
      orderOfSort = SortOrder.None;

      // Initialize the CaseInsensitiveComparer object
      objectCompare = new CaseInsensitiveComparer();

      // Clear column types and add default column types
      coltypesCollection.Clear();
      for (Int32 i = 0; i < listView.Columns.Count; i++)
      {
        coltypesCollection.Add(new HitColumnHeader(SortColumnTypes.StringType));
        coltypesCollection[i].SortType = SortColumnTypes.StringType;
      }

      // Add images to the header
      AddColumnHeaderImages();
      // Runs with column 0 and SortOrder.None, so column 0 gets the blank image.
      SetColSortImage();

      // Add column click event handler if asked for
      if (attachColumnClickEventHandler)
      {
        AddColumnClickEventHandler();
      }

      // Sorter is active by default
      sorterEnabled = true;
    }

    /// <summary>
    /// Class constructor.  Initializes various elements
    /// </summary>
    /// <param name="listViewControl">ListView control to be sorted</param>
    /// <param name="attachColumnClickEventHandler">Indicates if the to handle the ColumnClick event</param>
    /// <param name="colTypes">Params array of column types</param>
    public ListViewColumnSorter(ListView listViewControl, Boolean attachColumnClickEventHandler, params SortColumnTypes[] colTypes)
    {
      // Initialize Sorter as inactive
      sorterEnabled = false;

      // Initialize the column to '0'.
      columnToSort = 0;

      // store the listview
      listView = listViewControl;

      // Set listView.ListViewItemSorter=me so we a treated as a sorter 
      listView.ListViewItemSorter = this;

      // Initialize the sort order to 'none'
      orderOfSort = SortOrder.None;

      // Initialize the CaseInsensitiveComparer object
      objectCompare = new CaseInsensitiveComparer();

      // Clear column types and add default column types
      coltypesCollection.Clear();
      // The list is sized by colTypes, not by listView.Columns. Columns beyond it fall back to
      // StringType in Compare and ColumnClick.
      SetColType(colTypes);

      // Add images to the header
      AddColumnHeaderImages();
      SetColSortImage();

      // Add column click event handler if asked for
      if (attachColumnClickEventHandler)
      {
        AddColumnClickEventHandler();
      }

      // Sorter is active by default
      sorterEnabled = true;
    }

    ~ListViewColumnSorter()
    {
      coltypesCollection.Clear();
    }


    public void Dispose()
    {
      SortingImgList.Dispose();
      coltypesCollection = null;
      GC.SuppressFinalize(this);
    }
    #endregion

    #region Event Handling
    /// <summary>
    /// OverrideColumnClicked event params.
    /// </summary>
    public event OverrideColumnClickedDelegate OverrideColumnClicked;

    private void RaiseOverrideColumnClicked(Int32 column, SortOrder sortOrder)
    {
      if (OverrideColumnClicked != null)
        OverrideColumnClicked(column, sortOrder);
    }
    #endregion Event Handling

    #region Utility Functions
    /// <summary>
    /// GetArrowBitmap
    /// Creates arrow bitmap for depicting sort direction
    /// </summary>
    /// <param name="type">ArrowType requested</param>
    private Bitmap GetArrowBitmap(ArrowType type)
    {
      // Create a 16x16 pixel ARGB image
      Bitmap arrowImage = new Bitmap(16, 16);

      // Create a Graphics object for it for easy drawing
      Graphics graph = Graphics.FromImage(arrowImage);

      // Retrieve default pens for light and dark shading
      Pen lightPen = SystemPens.ControlLightLight;
      Pen darkPen = SystemPens.ControlDark;

      // Fill background with transparency
      graph.FillRectangle(Brushes.Transparent, 0, 0, 16, 16);

      // Draw arrows
      switch (type)
      {
        // ArrowType.Transparent has no case, which leaves the blank image used at index 0 for
        // unsorted columns.
        case ArrowType.Ascending:
          // Draw a triangle in the middle
          Point[] points = new Point[3];
          points[0] = new Point(2, 12);
          points[1] = new Point(12, 12);
          points[2] = new Point(7, 3);

          graph.FillPolygon(Brushes.LightGray, points);
          graph.DrawLine(lightPen, 2, 12, 12, 12);
          graph.DrawLine(lightPen, 12, 12, 7, 3);
          graph.DrawLine(darkPen, 7, 3, 2, 12);
          break;

        case ArrowType.Descending:
          // Draw a triangle in the middle
          points = new Point[3];
          points[0] = new Point(2, 3);
          points[1] = new Point(12, 3);
          points[2] = new Point(7, 12);

          graph.FillPolygon(Brushes.LightGray, points);
          graph.DrawLine(darkPen, 2, 3, 12, 3);
          graph.DrawLine(lightPen, 12, 3, 7, 12);
          graph.DrawLine(darkPen, 7, 12, 2, 3);
          break;
      }

      // Get rid of our graphics instance
      graph.Dispose();

      // Return the finished product
      return arrowImage;
    }
    #endregion Utility Functions

    #region Column Header Images

    public void SetColSortImage()
    {
      SetColSortImage(columnToSort, orderOfSort);
    }
    /// <summary>
    /// ClearAllSortImages
    /// Removes the sorting icons from all column headers of the listview control
    /// </summary>
    public void ClearAllSortImages()
    {
      if (listView != null)
      {
        // -1 matches no column index, so no column receives an image in the loop.
        SetColSortImage(ref listView, -1, SortOrder.None);
      }
    }
    /// <summary>
    /// SetColSortImage
    /// Displays a sorting icon on the header of the listview control, 
    /// based on the parameters passed
    /// </summary>
    /// <param name="Column">Column index</param>
    /// <param name="sortOrder">Sort order of the column</param>
    public void SetColSortImage(Int32 Column, SortOrder sortOrder)
    {
      if (listView == null) { throw new Exception("ListView control not set for ListViewColSorter!"); }

      SetColSortImage(ref listView, Column, sortOrder);
    }

    /// <summary>
    /// SetColSortImage
    /// Display's the sorted image by sending a message.
    /// </summary>
    /// <param name="theListView">The listview where the image is to be displayed.</param>
    /// <param name="Column"></param>
    /// <param name="sortOrder"></param>
    public void SetColSortImage(ref ListView theListView, Int32 Column, SortOrder sortOrder)
    {
      LVCOLUMN lvC = new LVCOLUMN();

      // sending the message to get the handle of the listview header
      IntPtr ptrHeader = SendMessage(theListView.Handle, LVM_GETHEADER, 0, 0);

      // Seting the imagelist in header
      SendMessage(ptrHeader, HDM_SETIMAGELIST, 0, SortingImgList.Handle);

      // Initializing all the coulumns by setting image less
      for (int i = 0; i <= theListView.Columns.Count - 1; i++)
      {
        HorizontalAlignment hAlignment = theListView.Columns[i].TextAlign;

        // Show the image otherwise hide the image provide that is the correct column
        if (Column == i)
        {
          // setting the column image index depending on the
          if (sortOrder == SortOrder.Ascending)
          {
            lvC.iImage = 1;
          }
          else if (sortOrder == SortOrder.Descending)
          {
            lvC.iImage = 2;
          }
          else
          {
            lvC.iImage = 0;
          }

          lvC.fmt = 0;
          if (hAlignment == HorizontalAlignment.Right)
            lvC.fmt = LVCFMT_RIGHT;
          if (hAlignment == HorizontalAlignment.Center)
            lvC.fmt = LVCFMT_CENTER;

          // The mask leaves out the text, width, order and subitem flags, so the control reads
          // only fmt and iImage from this struct and ignores the zeroed fields below.
          lvC.mask = LVCF_IMAGE | LVCF_FMT;

          // The + binds tighter than |, so this is LVCFMT_IMAGE | (LVCFMT_BITMAP_ON_RIGHT +
          // alignment). The alignment flag is only 0, 1 or 2, so adding it sets the same bits an
          // OR would. The alignment is carried over because LVCF_FMT replaces the column's whole
          // format.
          lvC.fmt = LVCFMT_IMAGE | LVCFMT_BITMAP_ON_RIGHT + lvC.fmt;

          // We are not changing the header text
          lvC.cchTextMax = 0;

          // Not changing the column width
          lvC.cx = 0;

          lvC.iOrder = 0;

          lvC.iSubItem = 0;

          // Not changing this as well
          lvC.pszText = IntPtr.Zero;

          // Time to fire the beast
          SendMessage(theListView.Handle, LVM_SETCOLUMN, i, ref lvC);
        }
        else
        {
          theListView.Columns[i].TextAlign = hAlignment;
        }
      }
    }

    /// <summary>
    /// AddColumnHeaderImages
    /// Adds images to the listview headers to indicate sorting
    /// </summary>
    public void AddColumnHeaderImages()
    {
      if (listView == null) { throw new Exception("ListView control not set for ListViewColSorter!"); }

      AddColumnHeaderImages(ref listView);
    }

    /// <summary>
    /// AddColumnHeaderImages
    /// Adds images to the listview headers to indicate sorting
    /// </summary>
    public void AddColumnHeaderImages(ref ListView theListView)
    {
      try
      {
        // Set up the ImageList to be assigned to the ListView header
        SortingImgList.ImageSize = new Size(16, 16);
        SortingImgList.TransparentColor = Color.Magenta;
        // Added in ArrowType order, so index 0 is blank, 1 is ascending and 2 is descending. Each
        // call appends three more images, but only the first three are ever referenced.
        SortingImgList.Images.Add(GetArrowBitmap(ArrowType.Transparent));
        SortingImgList.Images.Add(GetArrowBitmap(ArrowType.Ascending));
        SortingImgList.Images.Add(GetArrowBitmap(ArrowType.Descending));
        // Reading Handle creates the control's window if it does not exist yet, so this also works
        // before the form is shown.
        IntPtr ptrHeader = SendMessage(theListView.Handle, LVM_GETHEADER, 0, 0);
        SendMessage(ptrHeader, HDM_SETIMAGELIST, 0, SortingImgList.Handle);
      }
      catch (Exception ex)
      {
        throw new Exception("Error initializing column header icons: " + ex.Message);
      }
    }
    #endregion

    #region Properties
    public Int32 ColumnCount
    {
      get
      {
        // coltypesCollection is null after Dispose, so the count reads 0 then.
        if (coltypesCollection != null)
        {
          return coltypesCollection.Count;
        }
        else
        {
          return 0;
        }
      }
    }
    public Int32 SortColumn
    {
      get
      {
        return columnToSort;
      }
      set
      {
        columnToSort = value;
      }
    }
    public SortOrder Order
    {
      get
      {
        return orderOfSort;
      }
      set
      {
        orderOfSort = value;
      }
    }
    public Boolean Enabled
    {
      get
      {
        return sorterEnabled;
      }
      set
      {
        sorterEnabled = value;
      }
    }

    public Boolean SortTotalLine
    {
      get
      {
        return sortTotalLine;
      }
      set
      {
        sortTotalLine = value;
      }
    }
    public String TotalLineText
    {
      get
      {
        return totalLineText;
      }
      set
      {
        totalLineText = value;
      }
    }

    public List<HitColumnHeader> ColumnTypeList
    {
      get
      {
        return coltypesCollection;
      }
    }

    public ListView ListView
    {
      get
      {
        return listView;
      }
      set
      {
        listView = value;
      }
    }
    public Boolean UseBackGroundColor
    {
      get
      {
        return useBackGroundColor;
      }
      set
      {
        useBackGroundColor = value;
      }
    }

    public Color BackGroundSortColor
    {
      get
      {
        return backGroundSortColor;
      }
      set
      {
        backGroundSortColor = value;
      }
    }
    #endregion Properties

    #region Manipulators
    public void Disable()
    {
      sorterEnabled = false;
    }
    public void Enable()
    {
      sorterEnabled = true;
    }
    public void SetCols(int iColCount)
    {
      coltypesCollection.Clear();
      // Builds iColCount StringType entries. A count of zero or less leaves the list empty.
      for (int i = 1; i <= iColCount; i++)
      {
        coltypesCollection.Add(new HitColumnHeader(SortColumnTypes.StringType));
      }
    }

    public void SetColType(Int32 iColumn, SortColumnTypes iColType)
    {
      try
      {
        // The column index is 1-based here, unlike columnToSort. Missing entries are padded with
        // StringType so that index iColumn - 1 exists. With 2 entries, SetColType(4, t) adds 2
        // more and sets entry 3. An iColumn of 0 or less throws and is rethrown with the
        // "SetColType:" prefix.
        if (coltypesCollection.Count < iColumn)
        { // ensure enough columns exist
          for (int i = coltypesCollection.Count; i < iColumn; i++)
          {
            coltypesCollection.Add(new HitColumnHeader(SortColumnTypes.StringType));
          }
        }

        // store give column sort type
        coltypesCollection[iColumn - 1].SortType = iColType;
      }
      catch (Exception err)
      {
        throw new Exception("SetColType:" + err.Message);
      }
    }

    public void SetColType(params SortColumnTypes[] iColType)
    {
      try
      {
        // Array position i becomes 1-based column i + 1, so iColType[0] sets the type of ListView
        // column 0. The list grows to at least iColType.Length entries.
        for (int i = 0; i <= iColType.Length - 1; i++)
        {
          this.SetColType(i + 1, iColType[i]);
        }
      }
      catch (Exception err)
      {
        throw new Exception("SetColType:" + err.Message);
      }
    }
    #endregion Manipulators

    #region IComparer Members
    
    /// <summary>
    /// This method is inherited from the IComparer interface.  It compares the two objects passed using a case insensitive comparison.
    /// </summary>
    /// <param name="x">First object to be compared</param>
    /// <param name="y">Second object to be compared</param>
    /// <returns>The result of the comparison. "0" if equal, negative if 'x' is less than 'y' and positive if 'x' is greater than 'y'</returns>
    public Int32 Compare(Object x, Object y)
    {
      Int32 compareResult;
      ListViewItem listviewX, listviewY;
      Byte sortType;
      String xValue, yValue;

      // Ignore request if the sorter is disabled.
      if (!sorterEnabled)
        return 0;

      // Cast the objects to be compared to ListViewItem objects
      listviewX = (ListViewItem)x;
      listviewY = (ListViewItem)y;

      try
      {
        // Find out the sort type.
        if (columnToSort < coltypesCollection.Count)
          sortType = (Byte)coltypesCollection[columnToSort].SortType;
        else
          sortType = (Byte)SortColumnTypes.StringType;

        // Get values to be compared.
        if (listviewX.SubItems.Count > columnToSort)
        {
          xValue = listviewX.SubItems[columnToSort].Text;
        }
        else
        {
          // An item with no subitem at this column compares equal to everything. Any failure while
          // reading the column types or subitems also yields 0.
          return 0;
        }
        if (listviewY.SubItems.Count > columnToSort)
        {
          yValue = listviewY.SubItems[columnToSort].Text;
        }
        else
        {
          return 0;
        }
      }
      catch
      {
        return 0;
      }

      // Check User Prefs
      if (!sortTotalLine)
      {
        // Keep the totals line where it is
        if (listviewX.SubItems[0].Text == totalLineText)
        {
          return 0;  // leave them as is
        }
        if (listviewY.SubItems[0].Text == totalLineText)
        {
          return 0;  // leave them as is
        }
      }

      // Perform the comparison based on sort type.
      if (sortType == (Byte)SortColumnTypes.StringType)
      {
        try
        {
          compareResult = objectCompare.Compare(xValue, yValue);
        }
        catch
        {
          compareResult = 0;
        }
      }
      else if (sortType == (Byte)SortColumnTypes.NumberType)
      {
        //Check if strings can be converted to double format
        //not throw regular crash of objectCompare with a "last chance exception"
        double xValueDouble;
        double yValueDouble;
        // Parsing uses the current culture, so decimal and group separators follow the user's
        // locale.
        bool x_validSortableNumber = double.TryParse(listviewX.SubItems[columnToSort].Text,out xValueDouble);
        bool y_validSortableNumber = double.TryParse(listviewY.SubItems[columnToSort].Text, out yValueDouble);
        try
        {
          // The comparison is numeric only when both texts parse. A mixed pair such as "10" and
          // "n/a" is ordered as text.
          if (x_validSortableNumber && y_validSortableNumber)
          {
              compareResult = objectCompare.Compare(xValueDouble, yValueDouble);
          }
          else
          {
              compareResult = objectCompare.Compare(listviewX.SubItems[columnToSort].Text, listviewY.SubItems[columnToSort].Text);
          }
        }
        catch
        {
          compareResult = 0;
        }
      }
      else if (sortType == (Byte)SortColumnTypes.DateType)
      {
        try
        {
          // An empty date sorts before any non-empty one. Non-empty values are compared as dates
          // only when both parse, and otherwise as text.
          if (listviewX.SubItems[columnToSort].Text.Length == 0 || listviewY.SubItems[columnToSort].Text.Length == 0)
          {
            if (listviewX.SubItems[columnToSort].Text.Length == 0)
              compareResult = -1;
            else
              compareResult = 1;
          }
          else
          {
            // DateTime.Parse uses the current culture, so "03/04" orders differently under
            // month-first and day-first locales.
            if (IsDate(listviewX.SubItems[columnToSort].Text) && IsDate(listviewY.SubItems[columnToSort].Text))
              compareResult = objectCompare.Compare(DateTime.Parse(listviewX.SubItems[columnToSort].Text), DateTime.Parse(listviewY.SubItems[columnToSort].Text));
            else
              compareResult = objectCompare.Compare(listviewX.SubItems[columnToSort].Text, listviewY.SubItems[columnToSort].Text);
          }
        }
        catch
        {
          //  Error therefore the two values are equal
          compareResult = 0;
        }
      }
      else if (sortType == (Byte)SortColumnTypes.Deferred)
      {  // Column sorting will be taken care of elsewhere
        // The delegate receives the 0-based column, and its result is still negated below for
        // descending order.
        if (DeferredCompare != null)
          compareResult = DeferredCompare(columnToSort, listviewX, listviewY);
        else
          compareResult = 0;  // Called wrongly so no sort made
      }
      else if (sortType == (Byte)SortColumnTypes.StringInvertType)
      {
        try
        {
          // Reversing both strings orders by the end of the text first. "a.txt" and "b.csv" become
          // "txt.a" and "vsc.b", so .txt entries come before .csv entries.
          compareResult = objectCompare.Compare(InvertString(listviewX.SubItems[columnToSort].Text), InvertString(listviewY.SubItems[columnToSort].Text));
        }
        catch
        {
          //  Error therefore the two values are equal
          compareResult = 0;
        }
      }
      //NumberOrStringMix - try number compare first, if that fails, use string compare
      else if (sortType == (Byte)SortColumnTypes.NumberStringMix)
      {
        // Only a pair that is numeric on both sides is compared as numbers. One non-numeric value
        // switches the pair to a case-insensitive text comparison.
        if (!IsNumeric(listviewX.SubItems[columnToSort].Text) || !IsNumeric(listviewY.SubItems[columnToSort].Text))
        {
          try
          {
            compareResult = objectCompare.Compare(listviewX.SubItems[columnToSort].Text, listviewY.SubItems[columnToSort].Text);
          }
          catch
          {
            //  Error therefore the two values are equal
            compareResult = 0;
          }
        }
        else
        {
          try
          {
            compareResult = objectCompare.Compare(double.Parse(listviewX.SubItems[columnToSort].Text), double.Parse(listviewY.SubItems[columnToSort].Text));
          }
          catch
          {
            //  Error therefore the two values are equal
            compareResult = 0;
          }
        }
      }
      else if (sortType == (Byte)SortColumnTypes.ByteSize)
      {
        try
        {
          Int64 xByte = FormatToBytes(xValue);
          Int64 yByte = FormatToBytes(yValue);
          // If either side is unparsable, the pair is treated as equal rather than ordered.
          if (xByte == -1 || yByte == -1)
            compareResult = 0;
          else
            compareResult = objectCompare.Compare(xByte, yByte);
        }
        catch
        {
          compareResult = 0;
        }
      }
      else
      {
        compareResult = 0;
      }

      // Calculate correct return value based on object comparison
      if (orderOfSort == SortOrder.Ascending)
      {
        return compareResult;
      }
      else if (orderOfSort == SortOrder.Descending)
      {
        // Invert the value returned by objectCompare.Compare if the sort order is descending
        return (-compareResult);
      }
      else
      {
        // Return '0' to indicate they are equal
        return 0;
      }
    }
    #endregion IComparer Members

    #region SortingLogic

    /// <summary>
    /// InvertString
    /// Inverts the string that is passed in and returns it for use in sorting the listview.
    /// </summary>
    /// <param name="Str">String to invert with string</param>
    /// <returns>Inverted string</returns>
    private string InvertString(string Str)
    {
      StringBuilder invert = new StringBuilder();

      // Walks from the last character to the first, so "abc" gives "cba".
      for (int x = 1; x <= Str.Length; x++)
      {
        invert.Append(Str.Substring(Str.Length - x, 1));
      }

      return invert.ToString();
    }

    private Boolean IsNumeric(string theValue)
    {
      // Plain integers match the regex without parsing. Everything else is tried as a double in
      // the current culture.
      Match m = isInt32.Match(theValue);
      if (m.Success == true)
      {
        return m.Success;
      }
      else
      {
        double retNum;
        return double.TryParse(theValue, out retNum);
      }
    }
    private Boolean IsDate(string Date)
    {
      try
      {
        DateTime.Parse(Date);
        return true;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// ToggleSortOrder
    /// Toggles the sort order based on the sortOrder class variable.
    /// </summary>
    private void ToggleSortOrder(int column)
    {
      // Clicking the sorted column again flips the direction. Any other column, or any column
      // while Order is None, starts ascending, except ByteSize, which starts descending so the
      // largest sizes come first.
      if (column == SortColumn && Order != SortOrder.None)
      {
        // Reverse the current sort direction for this column.
        if (Order == SortOrder.Ascending)
        {
          Order = SortOrder.Descending;
        }
        else
        {
          Order = SortOrder.Ascending;
        }
      }
      else
      {
        // Set the column number that is to be sorted; default to ascending.
        SortColumn = column;
        //For 'ByteSize' type columns select descending or ascending depending upon what the initial click should select. Just what I prefer.
        if (column < coltypesCollection.Count && coltypesCollection[column].SortType == SortColumnTypes.ByteSize)
          Order = SortOrder.Descending;
        else
          Order = SortOrder.Ascending;
      }
    }
    #endregion SortingLogic

    #region Manual Sorting
    /// <summary>
    /// AddColumnClickEventHandler
    /// Wires up the column click event handler
    /// </summary>
    public void AddColumnClickEventHandler()
    {
      if (listView != null)
      {
        // Add event handlers
        listView.ColumnClick += new ColumnClickEventHandler(ColumnClick);
      }
    }

    public void SortNow()
    { // Just perform a sort on the same column we last used
      // Passes the current column, so ToggleSortOrder flips the direction instead of reapplying
      // it.
      SortNow(SortColumn);
    }
    /// <summary>
    /// SortNow
    /// Sorts the list.
    /// </summary>
    public void SortNow(Int32 column)
    {
      if (listView is ListView)
      {
        // With groups shown, the items are regrouped and the header arrows cleared. The sort order
        // is not toggled.
        if (listView.ShowGroups)
        {
          SetGroups(column);
          ClearAllSortImages();
          return;
        }

        ToggleSortOrder(column);

        // First check if we are supposed to to backcolor magic
        if (useBackGroundColor)
        {
          listView.BeginUpdate();
          for (int i = 0; i < listView.Items.Count; i++)
          {
            // Per-subitem BackColor is ignored unless this is false.
            listView.Items[i].UseItemStyleForSubItems = false;
            for (int j = 0; j < listView.Items[i].SubItems.Count; j++)
            {
              if (j == SortColumn)
              { //Sort column, color light grey blueish
                listView.Items[i].SubItems[j].BackColor = backGroundSortColor;
              }
              else
              {                 //non Sort column, color back to white
                listView.Items[i].SubItems[j].BackColor = System.Drawing.SystemColors.Window; //it will otherwise be transparent
              }
            }
          }
          listView.EndUpdate();
        }

        // Perform the sort with these new sort options.
        listView.Sort();
        SetColSortImage();

        // The selected item may have moved during the sort, so it is scrolled back into view.
        if (listView.SelectedItems.Count > 0)
        {
          listView.SelectedItems[0].EnsureVisible(); //Make lsure it's visibable in the List
        }
      }
    }

    /// <summary>
    /// The ColumnClick event handler
    /// </summary>
    private void ColumnClick(object sender, ColumnClickEventArgs e)
    {
      SelectedColumn = e.Column;
      // Get column type
      SortColumnTypes ctype;
      if (e.Column < coltypesCollection.Count)
        ctype = coltypesCollection[e.Column].SortType;
      else
        ctype = SortColumnTypes.StringType;

      // Sort list
      if (ctype != SortColumnTypes.Override)
        SortNow(e.Column);
      else
      {
        // For Override Columns we need to toggle sortorder ourselves
        ToggleSortOrder(e.Column);
        // Passes the order after toggling; the subscriber does the sorting.
        RaiseOverrideColumnClicked(e.Column, orderOfSort);
      }
    }
    #endregion Manual Sorting

    #region DeferredCompareDelegate
    /// <summary>
    /// Comparison used for columns of the Deferred sort type.
    /// </summary>
    public DeferredCompareDelegate DeferredCompare { get; set; }
    #endregion DeferredCompareDelegate

    #region Grouping
    private void SetGroups(int column)
    {
      // remove old groups
      listView.Groups.Clear();

      // find all distinct groups
      if (column > 0)
      {
        // Sorts by column 0, or by column 1 when grouping on column 0, using the current Order.
        // SortColumn keeps this value afterwards, so a following SortNow() uses it.
        SortColumn = 0; // sort by group first
      }
      else
      {
        SortColumn = 1; // sort by item second
      }
      listView.Sort();
      System.Collections.SortedList oGroups = new System.Collections.SortedList();
      foreach (ListViewItem lvi in listView.Items)
      {
        // Checking first keeps Add from throwing on a duplicate key, giving one group per distinct
        // text.
        if (oGroups[lvi.SubItems[column].Text] == null)
          oGroups.Add(lvi.SubItems[column].Text, new ListViewGroup(lvi.SubItems[column].Text, lvi.SubItems[column].Text));
      }

      // add new groups
      ListViewGroup[] arrLVG = new ListViewGroup[oGroups.Count];
      // Groups are added in the SortedList's key order, so group headers appear ordered by their
      // text.
      oGroups.Values.CopyTo(arrLVG, 0);
      listView.Groups.AddRange(arrLVG);

      // add group to items
      foreach (ListViewItem lvi in listView.Items)
      {
        string grp = lvi.SubItems[column].Text;
        // Each item gets the group whose key equals its text at this column.
        lvi.Group = (ListViewGroup)oGroups[grp];
      }
    }
    #endregion

    #region Byte Conversion
    /// <summary>
    /// FormatToBytes
    /// This function takes a string value in the format of either:
    /// '### KB', '### MB', '### GB', or '### byte(s)' and converts it to 
    /// an Int64 number of bytes.
    /// </summary>
    /// <param name="text">String value to use in conversion</param>      
    /// <returns>An Int64 value in bytes</returns>
    private Int64 FormatToBytes(string text)
    {
      double bytes;
      Int64 ret;

      try
      {
        if (text.IndexOf(BYTES, StringComparison.CurrentCultureIgnoreCase) > -1)
        {
          // Drops the last 8 characters, a space plus "byte(s)", so "512 byte(s)" parses "512".
          // The unit must sit at the end, preceded by exactly one space.
          bytes = Double.Parse(text.Substring(0, text.Length - 8));
        }
        else
        {
          // The unit is the last two characters, and the number is everything before the space
          // that precedes them. For example, "1.5 KB" gives 1.5 * 1024 = 1536. A suffix other than
          // KB, MB or GB still parses, but no multiplier is applied. Text shorter than three
          // characters, or a non-numeric prefix, throws here and yields -1.
          string AbbreviatedSize = text.Substring(text.Length - 2, 2).ToUpper();
          bytes = Double.Parse(text.Substring(0, text.Length - 3));
          if (AbbreviatedSize == KB)
          {
            bytes *= KBSIZE;
          }
          if (AbbreviatedSize == MB)
          {
            bytes *= MBSIZE;
          }
          if (AbbreviatedSize == GB)
          {
            bytes *= GBSIZE;
          }
        }

      }
      catch
      {
        // -1 marks unparsable text. Compare treats any pair containing -1 as equal.
        bytes = -1;
      }

      // we use Round because at some value above 2053.99999999999, we start getting
      // output like "2054.00099999988 KB."  Round removes that level of "accuracy"
      ret = Int64.Parse(Math.Round(bytes, 0).ToString()); //Bytes conversion things roundings
      return ret;
    }
    /// <summary>
    /// FileSizeToString
    /// This function converts from Int64 to a string formatted in
    /// the format of either:  '#.## KB', '#.## MB', '#.## GB', 
    /// or '# byte(s)'.
    /// </summary>
    /// <param name="filesize">The size in bytes of a file</param>
    /// <returns></returns>
    public static string FileSizeToString(Int64 filesize)
    {
      // The thresholds mirror FormatToBytes, so its output parses back: 1536 gives "1.50 KB" and
      // 1048576 gives "1.00 MB". Both sides use the current culture's decimal separator.
      if (filesize < KBSIZE)
      {
        return filesize.ToString() + " " + BYTES; //eg. 4byte(s)
      }
      else if (filesize < MBSIZE)
      {
        return (filesize / (1.0 * KBSIZE)).ToString("0.00") + " " + KB;
      }
      else if (filesize < GBSIZE)
      {
        return (filesize / (1.0 * MBSIZE)).ToString("0.00") + " " + MB; //MB Size example
      }
      else
      {
        return (filesize / (1.0 * GBSIZE)).ToString("0.00") + " " + GB; //GB size example

      }
    }
    #endregion Byte Conversion

  }

  /// <summary>
  /// Per-column sort settings. The position in ColumnTypeList is the 0-based ListView column.
  /// </summary>
  public class HitColumnHeader
  {
    SortColumnTypes sortType;
    HorizontalAlignment alignment;

    /// <summary>
    /// sortType stays 0, which is no SortColumnTypes member, so Compare reports every pair in such
    /// a column as equal.
    /// </summary>
    public HitColumnHeader()
    { // Used if type designed is passed to control

    }

    public HitColumnHeader(SortColumnTypes sortType)
    {
      this.sortType = sortType;
      this.alignment = HorizontalAlignment.Left;
    }

    public HitColumnHeader(SortColumnTypes sortType, HorizontalAlignment alignment)
    {
      this.sortType = sortType;
      this.alignment = alignment;
    }

    [Description("Set the sort type of the column.")]
    public SortColumnTypes SortType
    {
      get { return this.sortType; }
      set { this.sortType = value; }
    }

    [Description("Set the alignment of the column.")]
    public HorizontalAlignment Alignment
    {
      get { return this.alignment; }
      set { this.alignment = value; }
    }

  }

  /// <summary>
  /// Returns a negative, zero or positive value like IComparer.Compare. columnToSort is 0-based.
  /// </summary>
  public delegate int DeferredCompareDelegate(int columnToSort, ListViewItem x, ListViewItem y);

  public delegate void OverrideColumnClickedDelegate(int columnToSort, SortOrder sortOrder);

  /// <summary>
  /// Compare casts these values to Byte, so they must stay within 0 to 255. Override columns are
  /// never sorted here; a click on one only toggles the order and raises OverrideColumnClicked.
  /// </summary>
  public enum SortColumnTypes : int
  {
    StringType = 1,
    NumberType = 2,
    DateType = 3,
    StringInvertType = 4,
    NumberStringMix = 5,
    ByteSize = 6,
    Override = 7,
    Deferred = 8, // To allow sort to happen elsewhere
  }
}
