/*
 * Fills DeviceGrid with one DeviceBoard per cell of its row and column definitions, numbers the
 * cells row by row, and registers each board's view model with the DeviceListVm that becomes this
 * control's DataContext. While isAdjusting is set, mouse moves resize the grid. adjust_ColNr and
 * adjust_RowNr pick a cell, adjust_EdgeType picks which of its column and row edges move, and the
 * two offsets keep the pointer's distance from those edges. The track before each moved edge gets
 * a pixel size, and the track after it gets a star size so it absorbs the change. Releasing the
 * button ends the drag and clears that state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TeView.View.Bms.Parallel;
using TeView.ViewModel.Bms;
using TeView.ViewModel.Bms.Parallel;

namespace TeView.View.Bms
{
    /// <summary>
    /// DeviceList.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceList : UserControl
    {
        /// <summary>
        /// True while a drag is in progress, and the move handler ignores the mouse while it is
        /// false. It is public so it can be set from outside; this class only ever clears it.
        /// </summary>
        public bool isAdjusting = false;

        /// <summary>
        /// Zero-based column of the cell being dragged; a negative value stops the move handler
        /// before any column or row is resized.
        /// </summary>
        public int adjust_ColNr = -1;

        /// <summary>
        /// Zero-based row of that cell; the top row's top edge and the bottom row's bottom edge are
        /// never moved.
        /// </summary>
        public int adjust_RowNr = -1;

        /// <summary>
        /// Holds one of the EdgeTypes values; anything below 1 makes the move handler ignore the
        /// event.
        /// </summary>
        public int adjust_EdgeType = 0;

        /// <summary>
        /// A dragged left edge is placed at pointer X minus this value, and a right edge at pointer
        /// X plus it.
        /// </summary>
        public double adjust_Offset_X = 0;

        /// <summary>
        /// A dragged top edge is placed at pointer Y minus this value, and a bottom edge at pointer
        /// Y plus it.
        /// </summary>
        public double adjust_Offset_Y = 0;

        public DeviceList()
        {
            InitializeComponent();

            DeviceListVm deviceListVm = new DeviceListVm();

            this.DataContext = deviceListVm;

            // Must run after InitializeComponent because DeviceGrid and its definitions come from
            // the XAML; boards are built once, so definitions added later get none.
            InitGridPanel(deviceListVm);
        }


        /// <summary>
        /// 填充panel
        /// </summary>
        /// <param name="vm"></param>
        private void InitGridPanel(DeviceListVm vm)
        {
            int row = -1;    //从-1开始，编号和行号一直
            // Counts across the whole grid in row-major order: with 3 columns, the cell at row 1,
            // column 2 gets Id 5.
            int uid = 0;
            foreach (RowDefinition curRow in DeviceGrid.RowDefinitions)
            {
                row++;

                int col = -1;
                foreach (ColumnDefinition curCol in DeviceGrid.ColumnDefinitions)
                {
                    col++;
                    DeviceBoard deviceBoard = new DeviceBoard();

                    // The board supplies its own view model; if that is not a DeviceBoardVm, the
                    // cast yields null and the next assignment throws.
                    DeviceBoardVm deviceBoardVm = deviceBoard.DataContext as DeviceBoardVm;

                    // Two-digit uppercase hex, as devices are keyed: 7 becomes "07" and 12 "0C".
                    deviceBoardVm.IdStr = uid.ToString("X2");

                    deviceBoardVm.Id = uid;

                    // AddDeviceBoard is called in ascending Id order.
                    vm.AddDeviceBoard(deviceBoardVm);

                    uid++;

                    // Placing the board in the cell it was counted for keeps Id equal to row times
                    // column count plus col.
                    Grid.SetColumn(deviceBoard, col);

                    Grid.SetRow(deviceBoard, row);

                    DeviceGrid.Children.Add(deviceBoard);
                }
            }

        }

        /// <summary>
        /// 移动边界框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceList_MouseMove(object sender, MouseEventArgs e)
        {
            // Every move is passed on; the resizing method itself checks whether a drag is active.
            adjust_Cols_And_Rows(sender, e);
        }




        /// <summary>
        /// Selects which vertical edge moves: Left is the boundary with the previous column, Right
        /// the boundary with the next one.
        /// </summary>
        private enum Adjust_To_Col
        {
            Left=1,

            Right=2        
        }

        /// <summary>
        /// Selects which horizontal edge moves: Top is the boundary with the row above, Bottom the
        /// boundary with the row below.
        /// </summary>
        private enum Adjust_To_Row
        {
            Top=1,

            Bottom=2
        }


        /// <summary>
        /// 调整行列大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceList_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only a release during a drag does anything.
            if (isAdjusting)
            {
                try
                {
                    //确定行
                    foreach (UIElement element in DeviceGrid.Children)
                    {
                        //确定列
                        if (Grid.GetRow(element) == adjust_RowNr)
                        {
                            {
                                //判断类型
                                if (element.GetType() == typeof(DeviceBoard))
                                {
                                }
                            }
                        }


                    }
                }
                catch (Exception)
                {
                }

                // Clearing these fields means later moves do nothing until they are set again.
                isAdjusting = false;
                adjust_ColNr = -1;
                adjust_RowNr = -1;
                // The field starts at 0 but is reset to -1 here; both are below 1, so both make
                // the move handler return.
                adjust_EdgeType = -1;
                adjust_Offset_X = 0;
                adjust_Offset_Y = 0;
            }
        }


        /// <summary>
        /// Names the grabbed corner of the cell: its Left or Right half selects the column edge and
        /// its Top or Bottom half selects the row edge.
        /// </summary>
        private enum EdgeTypes
        {
            TopLeft = 1,

            TopRight = 2,

            BottomLeft = 3,

            BottomRight = 4
        }


        /// <summary>
        /// 双向重画行列
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void adjust_Cols_And_Rows(object sender, MouseEventArgs e)
        {




            /*******************-----双向拖动处理----******************/
            if (isAdjusting)
            {
                //类型判定
                if (adjust_EdgeType < 1) return;

                //左键是否松开了
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    // A move with the left button up ends the drag, but unlike the mouse-up
                    // handler it leaves the cell, edge and offset fields set.
                    isAdjusting = false;

                    return;
                }

                //列不能超出界限
                if (adjust_ColNr<0) return;

                //获取到坐标
                Point point = e.GetPosition(this);

                // The position is relative to this control, while the edge positions below are
                // sums of DeviceGrid track sizes, so the two match only when DeviceGrid starts at
                // the control's top-left corner.
                double mouseX = point.X;

                double mouseY = point.Y;

                //定义列类型
                int colType = 0;

                // TopLeft and BottomLeft move the left edge; every other value of 1 or more moves
                // the right edge.
                if (adjust_EdgeType == (int)EdgeTypes.TopLeft
                    || adjust_EdgeType == (int)EdgeTypes.BottomLeft)
                {
                    colType = (int)Adjust_To_Col.Left;
                }
                else
                {
                    colType = (int)Adjust_To_Col.Right;
                }

                int rowType = 0;

                // TopLeft and TopRight move the top edge; every other value of 1 or more moves the
                // bottom edge.
                if (adjust_EdgeType == (int)EdgeTypes.TopLeft 
                    || adjust_EdgeType == (int)EdgeTypes.TopRight)
                {
                    rowType = (int)Adjust_To_Row.Top;
                }
                else
                {
                    rowType = (int)Adjust_To_Row.Bottom;
                }
                /*******************-调整列-******************/
                double width = 0;

                // Sums the widths of the columns before the cell to get the X of its left edge:
                // widths 100 and 120 with adjust_ColNr 2 give 220.
                for (int i = 0; i < adjust_ColNr; i++)
                {
                    width = width + DeviceGrid.ColumnDefinitions[i].ActualWidth;
                }

                // The first column has no left neighbour to resize; its rows still follow the drag.
                if (colType == (int)Adjust_To_Col.Left && adjust_ColNr >= 1)
                {

                    //偏移
                    double delta_X1 = width + adjust_Offset_X - mouseX;




                    // The cell's own column becomes star-sized, weighted by its current width, so
                    // it absorbs what the left neighbour gains or loses. Example: edge 220, offset
                    // 10 and pointer X 200 give delta 30, so the left column goes from 120 to 90
                    // and the edge lands at 190, the pointer X minus the offset.
                    DeviceGrid.ColumnDefinitions[adjust_ColNr].Width = new GridLength(DeviceGrid.ColumnDefinitions[adjust_ColNr].ActualWidth, GridUnitType.Star);


                    ColumnDefinition colLeft = DeviceGrid.ColumnDefinitions[adjust_ColNr - 1];

                    double w1 = colLeft.ActualWidth - delta_X1;
                    // GridLength rejects negative sizes, so this step leaves the column as it is.
                    if (w1 >= 0)
                    {
                        colLeft.Width = new GridLength(w1);
                    }
                }
                else if (colType == (int)Adjust_To_Col.Right)
                {
                    // An index past the last column ends the whole handler, so the row step is
                    // skipped as well.
                    if(adjust_ColNr >= DeviceGrid.ColumnDefinitions.Count) return;

                    //调整当前列
                    width = width+DeviceGrid.ColumnDefinitions[adjust_ColNr].ActualWidth;

                    //偏移
                    double delta_X1 = width- adjust_Offset_X - mouseX;


                    //设定右侧列大小

                    if (adjust_ColNr < DeviceGrid.ColumnDefinitions.Count - 1)
                    {
                        // The column after the edge, if there is one, becomes star-sized to absorb
                        // the change; for the last column only its own width is set.
                        DeviceGrid.ColumnDefinitions[adjust_ColNr + 1].Width = new GridLength(DeviceGrid.ColumnDefinitions[adjust_ColNr+1].ActualWidth, GridUnitType.Star);
                    }


                    //设定左侧列大小

                    ColumnDefinition colLeft = DeviceGrid.ColumnDefinitions[adjust_ColNr];

                    //计算宽度
                    double w1 = colLeft.ActualWidth - delta_X1;
                    // Example: columns 100 and 120 with adjust_ColNr 1 put the right edge at 220;
                    // offset 10 and pointer X 240 give delta -30, so the column grows to 150 and
                    // the edge moves to 250. If the width would be negative it is left as is, and
                    // the row step still runs.
                    if (w1 >= 0)
                    {
                        colLeft.Width = new GridLength(w1);
                    }

                }

                /*******************-调整行-******************/
                double height = 0;

                // Y of the cell's top edge, summed in the same way as the column widths.
                for (int i = 0; i < adjust_RowNr; i++)
                {
                    height = height + DeviceGrid.RowDefinitions[i].ActualHeight;
                }

                if (rowType == (int)Adjust_To_Row.Top)
                {

                    // The top row has no row above it to resize, so a top-edge drag there ends the
                    // handler.
                    if (adjust_RowNr < 1 ) return;
                    
                    //偏移
                    double delta_Y1 = height+ adjust_Offset_Y - mouseY;


                    // As with columns, this row becomes star-sized and absorbs what the row above
                    // gains or loses.
                    DeviceGrid.RowDefinitions[adjust_RowNr].Height = new GridLength(DeviceGrid.RowDefinitions[adjust_RowNr].ActualHeight, GridUnitType.Star);


                    RowDefinition rowTop = DeviceGrid.RowDefinitions[adjust_RowNr-1];

                    double h1 = rowTop.ActualHeight - delta_Y1;
                    // A negative height leaves the row unchanged.
                    if (h1 < 0) return;

                    rowTop.Height = new GridLength(h1);
                }
                else
                {
                    if(adjust_RowNr < 0) return;                    
                    // The last row's bottom edge is not dragged, because there is no row below to
                    // take up the change.
                    if (adjust_RowNr >= DeviceGrid.RowDefinitions.Count -1) return;

                    //下侧顶层调整
                    height = height + DeviceGrid.RowDefinitions[adjust_RowNr].ActualHeight;

                    //偏移
                    double delta_Y1 = height - adjust_Offset_Y - mouseY;

                    //调整上侧(要先调整上侧，然后下侧才会同步缩短)
                    if(adjust_RowNr< DeviceGrid.RowDefinitions.Count)
                    {
                        // The row below becomes star-sized and absorbs the change to this row's
                        // fixed height.
                        DeviceGrid.RowDefinitions[adjust_RowNr+1].Height = new GridLength(DeviceGrid.RowDefinitions[adjust_RowNr+1].ActualHeight, GridUnitType.Star);
                    }


                    RowDefinition rowTop = DeviceGrid.RowDefinitions[adjust_RowNr];

                    double h1 = rowTop.ActualHeight - delta_Y1;
                    if (h1 < 0) return;

                    // Example: row 0 of height 80, offset 5 and pointer Y 100 give delta -25, so
                    // the row grows to 105 and its bottom edge sits at 105, the pointer Y plus the
                    // offset.
                    rowTop.Height = new GridLength(h1);
                }

            }
        }
    }
}
