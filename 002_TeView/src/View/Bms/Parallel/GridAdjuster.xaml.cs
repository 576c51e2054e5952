/*
 * Provides the four corner handles that start a resize of a device board inside the DeviceList
 * grid. Each handle's press records which corner was taken and calls one shared routine. That
 * routine climbs the parent chain to the DeviceList and stores the adjusting flag, the corner, the
 * board's grid row and column, and how far the press point lies from the handle's outer edges.
 */
using BrariZa.Common;
using BrariZa.Dev;
using BrariZa.JsonModel;
using BrariZa.Ptcl;
using BrariZa.System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using BrariZa;
using System.Windows.Media.TextFormatting;
using BrariZa.Model;
using TeView.ViewModel.Bms.Parallel;

namespace TeView.View.Bms.Parallel
{
    /// <summary>
    /// GridAdjuster.xaml 的交互逻辑
    /// </summary>
    public partial class GridAdjuster : UserControl
    {
        /// <summary>
        /// Holds an EdgeTypes value as an int and stays 0, which matches no corner, until a handle
        /// is pressed.
        /// </summary>
        public int edgeType = 0;
        public GridAdjuster()
        {
            InitializeComponent();
        }

        private void recRightBottom_MouseDown(object sender, MouseButtonEventArgs e)
        {
            edgeType = (int)EdgeTypes.BottomRight;
            set_IsAdjusting(sender, e);
        }

        private void recLeftBottom_MouseDown(object sender, MouseButtonEventArgs e)
        {
            edgeType = (int)EdgeTypes.BottomLeft;
            set_IsAdjusting(sender, e);
        }

        private void recRightTop_MouseDown(object sender, MouseButtonEventArgs e)
        {
            edgeType = (int)EdgeTypes.TopRight;
            set_IsAdjusting(sender, e);
        }

        private void recLeftTop_MouseDown(object sender, MouseButtonEventArgs e)
        {
            edgeType = (int)EdgeTypes.TopLeft;
            set_IsAdjusting(sender, e);
        }
        private void set_IsAdjusting(object sender, MouseButtonEventArgs e)
        {
            // Expects the nesting GridAdjuster, Grid, DeviceBoard, Grid, DeviceList; a different
            // nesting makes one of these casts null.
            Grid grid = this.Parent as Grid;//devPanel
            DeviceBoard dbHost = grid.Parent as DeviceBoard; //devicePanel
            Grid gridPanel = dbHost.Parent as Grid;//main grid
            DeviceList deviceList = gridPanel.Parent as DeviceList;
            deviceList.isAdjusting = true;
            deviceList.adjust_EdgeType = this.edgeType;


            // Row and column are read from the DeviceBoard, the element placed in the list's grid,
            // not from this control.
            int rowNr = Grid.GetRow(dbHost);
            int colNr = Grid.GetColumn(dbHost);

            deviceList.adjust_ColNr = colNr;
            deviceList.adjust_RowNr = rowNr;
            Border devBorder = sender as Border;
            Point pos = e.GetPosition(devBorder); // 获取鼠标在边角Border中的位置
            // Offsets are measured from the dragged corner. For TopRight on a handle 10 wide
            // pressed at X = 3, the X offset is 10 - 3 = 7. The top and bottom checks are separate
            // if chains, but each edge type matches a single branch, so only one pair of values is
            // written.
            if (this.edgeType == (int)EdgeTypes.TopLeft)
            {
                deviceList.adjust_Offset_X = pos.X;
                deviceList.adjust_Offset_Y = pos.Y;
            }
            else if (this.edgeType == (int)EdgeTypes.TopRight)
            {
                deviceList.adjust_Offset_X = devBorder.ActualWidth - pos.X;
                deviceList.adjust_Offset_Y = pos.Y;
            }
            if (this.edgeType == (int)EdgeTypes.BottomLeft)
            {
                deviceList.adjust_Offset_X = pos.X;
                deviceList.adjust_Offset_Y = devBorder.ActualHeight - pos.Y;
            }
            else if (this.edgeType == (int)EdgeTypes.BottomRight)
            {
                deviceList.adjust_Offset_X = devBorder.ActualWidth - pos.X;
                deviceList.adjust_Offset_Y = devBorder.ActualHeight - pos.Y;
            }

        }

        /// <summary>
        /// Starts at 1, so edgeType's initial 0 matches no member.
        /// </summary>
        private enum EdgeTypes : int
        {
            TopLeft = 1,
            TopRight = 2,
            BottomLeft = 3,
            BottomRight = 4,
        }
    }
}
