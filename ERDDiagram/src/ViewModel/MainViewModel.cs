/*
 * Drives an entity-relationship diagram editor. Entity metadata and a saved diagram are loaded
 * through IDataService and turned into nodes (MyNode) and connections (MyConnection) in
 * MyEntityList, which SaveDiagram serializes back to XML. Most service calls are asynchronous:
 * IsBusy is set before each request and cleared in its callback. Canvas size, zoom scales and
 * scroll offsets are shared state that CheckForScrollBarsVisibility reconciles whenever one of
 * them changes. AddEntity reads the _entity and _selectedEntity fields, so every caller sets both
 * before calling it. Edit commands open pages through the page script function OpenCRMwindow,
 * using URLs built on ClientScript.GetServerUrl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ERDDiagram.Model;
using BRINENOR.Shapes.Common;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using ERDDiagram.helpers;
using System.Windows.Browser;
using BRINENOR.Shapes.Common.Connections;
using System.Collections.ObjectModel;

namespace ERDDiagram.ViewModel
{
    /// <summary>
    /// Holds all editor state as change-notifying properties. Each command is created on its first
    /// get and cached in its backing field, so bindings and RaiseCanExecuteChanged calls always
    /// work on the same instance.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Read only by SaveDiagram's callback: when this is true and IsDirty is still set after a
        /// successful save, the host form's entity is saved and closed.
        /// </summary>
        public bool CloseForm { get; set; }

        #region CanvaDesigner


        /// <summary>
        /// Mouse handler that keeps the selected node inside the visible area and grows the canvas
        /// by 300 whenever the node touches an edge. The sender must be a Diagram whose Parent is a
        /// Canvas whose Parent is a Grid, because the Grid's ActualWidth and ActualHeight are the
        /// limits. Example: in an 800-wide Grid, a node 200 wide dropped at X = 650 exceeds 800 -
        /// 200 = 600, so the canvas widens and the node moves to 650 - 10 - 200 = 440.
        /// </summary>
        public void NodePositionChanged(Object sender, MouseButtonEventArgs e)
        {
            // Connections and other shapes are ignored; only nodes are clamped.
            if (SelectedDiagramItem is MyNode)
            {
                if (((MyNode)SelectedDiagramItem).Position.X < 10)
                {
                    // Left edge: a node dropped at X = 4 is pulled back to X = 10, keeping its Y,
                    // and the canvas gains 300 units of width.
                    LayoutrootWidth += 300; ((MyNode)SelectedDiagramItem).Position = new Point(10, ((MyNode)SelectedDiagramItem).Position.Y);
                }
                else if (((MyNode)SelectedDiagramItem).Position.X > ((Grid)((Canvas)((BRINENOR.Shapes.Common.Diagram)sender).Parent).Parent).ActualWidth - ((MyNode)SelectedDiagramItem).Width)
                {
                    // Right edge: the node is moved left by its own width plus 10, so it is fully
                    // inside the old visible width again.
                    LayoutrootWidth += 300;
                    ((MyNode)SelectedDiagramItem).Position = new Point(((MyNode)SelectedDiagramItem).Position.X - 10 - ((MyNode)SelectedDiagramItem).Width, ((MyNode)SelectedDiagramItem).Position.Y);
                }

                // Vertical clamping is checked separately, so a node dropped in a corner can grow
                // both dimensions in one call.
                if (((MyNode)SelectedDiagramItem).Position.Y < 10)
                {
                    LayoutrootHeight += 300; ((MyNode)SelectedDiagramItem).Position = new Point(((MyNode)SelectedDiagramItem).Position.X, 10);
                }
                else if (((MyNode)SelectedDiagramItem).Position.Y > ((Grid)((Canvas)((BRINENOR.Shapes.Common.Diagram)sender).Parent).Parent).ActualHeight - ((MyNode)SelectedDiagramItem).Height)
                {
                    // Bottom edge: the node moves up by its height plus 10, mirroring the
                    // right-edge case.
                    LayoutrootHeight += 300;

                    ((MyNode)SelectedDiagramItem).Position = new Point(((MyNode)SelectedDiagramItem).Position.X, ((MyNode)SelectedDiagramItem).Position.Y - ((MyNode)SelectedDiagramItem).Height - 10);
                }
                // The LayoutrootWidth and LayoutrootHeight setters do not recompute the scroll
                // bars, so the check has to be called here after they change.
                CheckForScrollBarsVisibility();
            }


        }

        /// <summary>
        /// The <see cref="LayoutrootActualWidth" /> property's name.
        /// </summary>
        public const string LayoutrootActualWidthPropertyName = "LayoutrootActualWidth";

        /// <summary>
        /// The visible viewport width, compared against the zoomed canvas width to decide whether a
        /// horizontal scroll bar is needed; starts at 600.
        /// </summary>
        private double _LayoutrootActualWidth = 600;

        /// <summary>
        /// Sets and gets the LayoutrootActualWidth property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double LayoutrootActualWidth
        {
            get
            {
                return _LayoutrootActualWidth;
            }

            set
            {
                if (_LayoutrootActualWidth == value)
                {
                    return;
                }
                _LayoutrootActualWidth = value;
                // Scroll visibility and offsets are recomputed before the change is announced, so
                // listeners see values that match the new viewport size.
                CheckForScrollBarsVisibility();
                RaisePropertyChanged(LayoutrootActualWidthPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="LayoutrootWidth" /> property's name.
        /// </summary>
        public const string LayoutrootWidthPropertyName = "LayoutrootWidth";

        /// <summary>
        /// Logical canvas width before zoom. It is saved into the diagram file, restored on load
        /// and multiplied by ZoomScaleX for the scroll checks.
        /// </summary>
        private double _LayoutrootWidth = 600;

        /// <summary>
        /// Sets and gets the LayoutrootWidth property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double LayoutrootWidth
        {
            get
            {
                return _LayoutrootWidth;
            }

            set
            {
                // The equality check skips the notification when the value is unchanged; callers
                // that add 300 always pass a new value.
                if (_LayoutrootWidth == value)
                {
                    return;
                }


                _LayoutrootWidth = value;
                RaisePropertyChanged(LayoutrootWidthPropertyName);
            }
        }
        /// <summary>
        /// The <see cref="LayoutrootActualHeight" /> property's name.
        /// </summary>
        public const string LayoutrootActualHeightPropertyName = "LayoutrootActualHeight";

        /// <summary>
        /// Visible viewport height, the vertical counterpart of _LayoutrootActualWidth; starts at
        /// 600.
        /// </summary>
        private double _LayoutrootActualHeight = 600;

        /// <summary>
        /// Sets and gets the LayoutrootActualHeight property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double LayoutrootActualHeight
        {
            get
            {
                return _LayoutrootActualHeight;
            }

            set
            {
                if (_LayoutrootActualHeight == value)
                {
                    return;
                }
                _LayoutrootActualHeight = value;
                // Same order as the width setter: reconcile scroll state first, then raise the
                // change.
                CheckForScrollBarsVisibility();
                RaisePropertyChanged(LayoutrootActualHeightPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="LayoutrootHeight" /> property's name.
        /// </summary>
        public const string LayoutrootHeightPropertyName = "LayoutrootHeight";

        /// <summary>
        /// Logical canvas height before zoom; it is saved into and restored from the diagram file
        /// like the width.
        /// </summary>
        private double _LayoutrootHeight = 600;

        /// <summary>
        /// Sets and gets the LayoutrootHeight property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double LayoutrootHeight
        {
            get
            {
                return _LayoutrootHeight;
            }

            set
            {
                if (_LayoutrootHeight == value)
                {
                    return;
                }


                _LayoutrootHeight = value;
                RaisePropertyChanged(LayoutrootHeightPropertyName);
            }
        }

        RelayCommand _resizeDiagram = null;
        /// <summary>
        /// Gets the ResizeDiagram command.
        /// </summary>
        public RelayCommand ResizeDiagram
        {
            get
            {
                return _resizeDiagram
                    ?? (_resizeDiagram = new RelayCommand(
                    () =>
                    {
                        MessageBox.Show("11");
                    }));
            }
        }

        #endregion

        /// <summary>
        /// Visible only while DiagramID is null or empty. DiagramDisplay below is its exact
        /// complement, so the view shows either the warning or the diagram, never both.
        /// </summary>
        public System.Windows.Visibility WarningMessage
        {
            get
            {
                if (string.IsNullOrEmpty(DiagramID))
                {
                    return Visibility.Visible;
                }
                else
                    return Visibility.Collapsed;


            }
        }

        public System.Windows.Visibility DiagramDisplay
        {
            get
            {
                if (!string.IsNullOrEmpty(DiagramID))
                {
                    return Visibility.Visible;
                }
                else
                    return Visibility.Collapsed;


            }
        }
        /// <summary>
        /// The <see cref="DiagramDisplay" /> property's name.
        /// </summary>
        public const string DiagramDisplayPropertyName = "DiagramDisplay";

        /// <summary>
        /// The <see cref="DiagramID" /> property's name.
        /// </summary>
        public const string DiagramIDPropertyName = "DiagramID";

        /// <summary>
        /// Key for GetDiagramData and SaveDiagramData. The constructor always replaces this empty
        /// start value, either from the host's "id" init parameter or from a fixed fallback string.
        /// </summary>
        private string _diagramid = "";

        /// <summary>
        /// Sets and gets the DiagramID property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string DiagramID
        {
            get
            {
                return _diagramid;
            }

            set
            {
                if (_diagramid == value)
                {
                    return;
                }

                _diagramid = value;
                RaisePropertyChanged(DiagramIDPropertyName);
            }
        }

        #region ZoomCommand
        RelayCommand _ZoomLessCommand = null;

        /// <summary>
        /// Gets the ZoomLessCommand.
        /// </summary>
        public RelayCommand ZoomLessCommand
        {
            get
            {
                return _ZoomLessCommand
                    ?? (_ZoomLessCommand = new RelayCommand(
                    () =>
                    {
                        // Zooming out is the same operation as zooming in, called with false; the
                        // step and the limits are handled in ExecuteZoomOperation.
                        ExecuteZoomOperation(false);
                    }));
            }
        }
        RelayCommand _ZoomPlusCommand = null;

        /// <summary>
        /// Gets the ZoomPlusComand.
        /// </summary>
        public RelayCommand ZoomPlusComand
        {
            get
            {
                return _ZoomPlusCommand
                    ?? (_ZoomPlusCommand = new RelayCommand(
                    () =>
                    {
                        ExecuteZoomOperation(true);
                    }));
            }
        }
        /// <summary>
        /// The <see cref="ZoomScaleX" /> property's name.
        /// </summary>
        public const string ZoomScaleXPropertyName = "ZoomScaleX";

        /// <summary>
        /// Horizontal zoom factor, where 1.0 means unscaled. ExecuteZoomOperation changes X and Y
        /// together in steps of 0.2, so the two stay equal unless something sets them separately.
        /// </summary>
        private double _zoomScaleX = 1.0;

        /// <summary>
        /// Sets and gets the ZoomScaleX property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double ZoomScaleX
        {
            get
            {
                return _zoomScaleX;
            }

            set
            {
                if (_zoomScaleX == value)
                {
                    return;
                }


                _zoomScaleX = value;
                RaisePropertyChanged(ZoomScaleXPropertyName);
            }
        }


        /// <summary>
        /// The <see cref="ZoomScaleY" /> property's name.
        /// </summary>
        public const string ZoomScaleYPropertyName = "ZoomScaleY";

        private double _zoomScaleY = 1.0;

        /// <summary>
        /// Sets and gets the ZoomScaleY property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double ZoomScaleY
        {
            get
            {
                return _zoomScaleY;
            }

            set
            {
                if (_zoomScaleY == value)
                {
                    return;
                }


                _zoomScaleY = value;
                RaisePropertyChanged(ZoomScaleYPropertyName);
            }
        }


        #endregion ZoomCommand



        #region  ScrolCommand
        /// <summary>
        /// The <see cref="ScrollVerticalOffset" /> property's name.
        /// </summary>
        public const string ScrollVerticalOffsetPropertyName = "ScrollVerticalOffset";

        /// <summary>
        /// Treated as an unscaled distance: AdjustYOffsetBasedOnNewZoomParams multiplies it by
        /// ZoomScaleY before comparing it with canvas sizes. It is only ever reduced here, except
        /// for the fixed value 10 that is set on the horizontal offset after loading.
        /// </summary>
        private double _scrollVerticalOffset = 0;

        /// <summary>
        /// Sets and gets the ScrollVerticalOffset property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double ScrollVerticalOffset
        {
            get
            {
                return _scrollVerticalOffset;
            }

            set
            {
                if (_scrollVerticalOffset == value)
                {
                    return;
                }


                _scrollVerticalOffset = value;
                RaisePropertyChanged(ScrollVerticalOffsetPropertyName);
            }
        }


        /// <summary>
        /// The <see cref="ScrollHorizontalOffset" /> property's name.
        /// </summary>
        public const string ScrollHorizontalOffsetPropertyName = "ScrollHorizontalOffset";

        /// <summary>
        /// Horizontal counterpart of _scrollVerticalOffset. The load routines set it to 10 once
        /// their nodes are drawn.
        /// </summary>
        private double _scrollHorizontalOffset = 0;

        /// <summary>
        /// Sets and gets the ScrollHorizontalOffset property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double ScrollHorizontalOffset
        {
            get
            {
                return _scrollHorizontalOffset;
            }

            set
            {
                if (_scrollHorizontalOffset == value)
                {
                    return;
                }


                _scrollHorizontalOffset = value;
                RaisePropertyChanged(ScrollHorizontalOffsetPropertyName);
            }
        }


        /// <summary>
        /// The <see cref="VerticalScrollVisibility" /> property's name.
        /// </summary>
        public const string VerticalScrollVisibilityPropertyName = "VerticalScrollVisibility";

        /// <summary>
        /// Starts as Auto. After the first CheckForScrollBarsVisibility call it is only ever Hidden
        /// or Visible.
        /// </summary>
        private ScrollBarVisibility _VerticalScrollVisibility = ScrollBarVisibility.Auto;

        /// <summary>
        /// Sets and gets the VerticalScrollVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ScrollBarVisibility VerticalScrollVisibility
        {
            get
            {
                return _VerticalScrollVisibility;
            }

            set
            {
                if (_VerticalScrollVisibility == value)
                {
                    return;
                }


                _VerticalScrollVisibility = value;
                RaisePropertyChanged(VerticalScrollVisibilityPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="HorizontalScrollBarVisibility" /> property's name.
        /// </summary>
        public const string HorizontalScrollBarVisibilityPropertyName = "HorizontalScrollBarVisibility";

        private ScrollBarVisibility _HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;

        /// <summary>
        /// Sets and gets the HorizontalScrollBarVisibility property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get
            {
                return _HorizontalScrollBarVisibility;
            }

            set
            {
                if (_HorizontalScrollBarVisibility == value)
                {
                    return;
                }


                _HorizontalScrollBarVisibility = value;
                RaisePropertyChanged(HorizontalScrollBarVisibilityPropertyName);
            }
        }

        #endregion ScrolCommand

        #region ZoomCommandExecute

        /// <summary>
        /// Changes both scale factors by 0.2 unless the current X scale is already past a limit.
        /// Because the limit is checked before the step, the scale ends up between about 0.2 and
        /// 2.2. From 1.0, four zoom-outs give 0.8, 0.6, 0.4 and 0.2, and a fifth is refused because
        /// 0.2 &lt; 0.4. Five zoom-ins reach about 2.0 (just under it, because of binary rounding),
        /// a sixth gives about 2.2, and any further zoom-in is refused.
        /// </summary>
        public void ExecuteZoomOperation(bool zoomIn)
        {
            double zoomValue = zoomIn ? 0.2 : -0.2;

            // Only ZoomScaleX is tested; ZoomScaleY is assumed to match because both always change
            // together.
            bool zoomValueBounds = (!zoomIn && ZoomScaleX < 0.4) || (zoomIn && ZoomScaleX > 2.0);

            if (!zoomValueBounds)
            {
                ZoomScaleX += zoomValue;
                ZoomScaleY += zoomValue;

                // After a zoom step the scroll bars and offsets are recomputed, because the scaled
                // canvas size has just changed.
                CheckForScrollBarsVisibility();
            }
        }

        /// <summary>
        /// Hides a scroll bar when the viewport is strictly larger than the zoomed canvas in that
        /// direction and shows it otherwise, including when they are equal. It then pulls the
        /// scroll offsets back toward the new bounds. Example: a canvas 600 wide at zoom 1.2 is 720
        /// wide scaled; 600 &gt; 720 is false, so the horizontal bar is Visible.
        /// </summary>
        public void CheckForScrollBarsVisibility()
        {
            Size LayoutRootScaledSize = GetLayoutCanvasScaledSize();
            Debug.WriteLine("ActualWidthProperty = " + LayoutrootActualWidth);
            Debug.WriteLine("LayoutrootWidth = " + LayoutrootWidth + " LayoutRootScaledSize = " + LayoutRootScaledSize.Width);
            // True means the content fits, which is why it maps to Hidden two steps below.
            bool VisibilityHorizontalScroll = LayoutrootActualWidth > LayoutRootScaledSize.Width;

            bool VisibilityVerticalScroll = LayoutrootActualHeight > LayoutRootScaledSize.Height;

            HorizontalScrollBarVisibility = VisibilityHorizontalScroll ? ScrollBarVisibility.Hidden : ScrollBarVisibility.Visible;

            VerticalScrollVisibility = VisibilityVerticalScroll ? ScrollBarVisibility.Hidden : ScrollBarVisibility.Visible;

            // The offsets are adjusted with the same scaled size used for the visibility decision,
            // so both agree within one call.
            AdjustXOffsetBasedOnNewZoomParams(LayoutRootScaledSize);
            AdjustYOffsetBasedOnNewZoomParams(LayoutRootScaledSize);
        }

        /// <summary>
        /// Canvas size after zoom. Example: 600 × 1.2 gives a width of 720, and 600 × 0.8 gives a
        /// height of 480.
        /// </summary>
        private Size GetLayoutCanvasScaledSize()
        {
            Size size = new Size();
            size.Width = LayoutrootWidth * ZoomScaleX;
            size.Height = LayoutrootHeight * ZoomScaleY;
            return size;
        }


        /// <summary>
        /// Converts a scaled length back to canvas units by dividing by the zoom. The zoom commands
        /// never bring the scale below about 0.2, so they cannot make the divisor zero.
        /// </summary>
        protected double UnscaleValueX(double value)
        {
            return value / ZoomScaleX;
        }

        protected double UnscaleValueY(double value)
        {
            return value / ZoomScaleY;
        }

        /// <summary>
        /// Reduces the vertical offset when the scrolled view would show space beyond the canvas,
        /// using LayoutrootHeight as the visible height. Example: height 600, zoom 2.0 and offset
        /// 700 give a scaled size of 1200 and a scaled offset of 1400. The overflow is then 600 -
        /// (1200 - 1400) = 800, and the offset becomes 700 - 800 / 2 = 300. With height 600, zoom
        /// 1.0 and offset 50, the overflow is 50 and the offset falls to 0.
        /// </summary>
        protected void AdjustYOffsetBasedOnNewZoomParams(Size LayoutRootScaledSize)
        {


            //Scaling of the scrolling Height based on current _zoomscale
            double scaledScrollbarVerticalHeight = ScrollVerticalOffset * ZoomScaleY;

            //Calculates how much Viewport is visible out of bounds by the way Canvas is
            //positioned inside of scrollviewer at the moment.
            double verticalHeight = LayoutrootHeight - (LayoutRootScaledSize.Height - scaledScrollbarVerticalHeight);

            //If some part of Viewport is visible out of bounds, the vertical offset is reduced to hide it.
            if (ScrollVerticalOffset > 0 && verticalHeight > 0)
            {
                // The overflow is measured in scaled units, so it is unscaled before being taken
                // off the offset. Any result of zero or less is clamped to 0 below.
                double unscaledScrollbarVerticalHeight = ScrollVerticalOffset - UnscaleValueY(verticalHeight);

                if (unscaledScrollbarVerticalHeight > 0)
                {
                    ScrollVerticalOffset = unscaledScrollbarVerticalHeight;
                }
                else
                {
                    ScrollVerticalOffset = 0;
                }
            }

        }


        /// <summary>
        /// Horizontal mirror of AdjustYOffsetBasedOnNewZoomParams, using LayoutrootWidth,
        /// ZoomScaleX and ScrollHorizontalOffset with the same arithmetic. An offset of 0 is never
        /// changed.
        /// </summary>
        protected void AdjustXOffsetBasedOnNewZoomParams(Size LayoutRootScaledSize)
        {
            //Scaling of the scrolling width based on current _zoomscale
            double scaledScrollbarHorizontalWidth = ScrollHorizontalOffset * ZoomScaleX;

            //Calculates how much Viewport is visible out of bounds by the way Canvas is
            //positioned inside of scrollviewer at the moment.
            double horizontalWidth = LayoutrootWidth - (LayoutRootScaledSize.Width - scaledScrollbarHorizontalWidth);

            //If some part of Viewport is visible out of bounds, the horizontal offset is reduced to hide it.
            if (ScrollHorizontalOffset > 0 && horizontalWidth > 0)
            {
                double unscaledScrollbarHorizontalWidth = ScrollHorizontalOffset - UnscaleValueX(horizontalWidth);

                if (unscaledScrollbarHorizontalWidth > 0)
                {
                    ScrollHorizontalOffset = unscaledScrollbarHorizontalWidth;
                }
                else
                {
                    ScrollHorizontalOffset = 0;
                }
            }

        }
        #endregion ZoomCommandExecute

        #region EDIT



        /// <summary>
        /// Gets the SelectShapeCommand.
        /// </summary>
        private RelayCommand<ShapeBase> _selectShape;
        /// <summary>
        /// Selects only MyNode parameters. Connections, other shapes and null leave the current
        /// selection as it is. Setting SelectedDiagramItem also refreshes DeleteEntityCommand's
        /// can-execute state.
        /// </summary>
        public RelayCommand<ShapeBase> SelectShapeCommand
        {
            get
            {
                return _selectShape
                    ?? (_selectShape = new RelayCommand<ShapeBase>(
                        p =>
                        {
                            if (p is MyNode)
                            {
                                MyNode node = (MyNode)p;
                                SelectedDiagramItem = node;
                            }
                        }
                    ));
            }
        }
        RelayCommand _selectNode = null;

        /// <summary>
        /// Gets the SelectNode command.
        /// </summary>
        public RelayCommand SelectNode
        {
            get
            {
                return _selectNode
                    ?? (_selectNode = new RelayCommand(
                    () =>
                    {
                        MessageBox.Show("11");
                    }));
            }
        }


        /// <summary>
        /// Opens the attribute page that creates a new field on the entity of the selected node or,
        /// when no node is selected, on the selected attribute's entity. A selected node takes
        /// precedence. When neither is selected, nothing opens.
        /// </summary>
        RelayCommand _NewFieldCommand = null;

        /// <summary>
        /// Gets the NewFieldCommand.
        /// </summary>
        public RelayCommand NewFieldCommand
        {
            get
            {
                return _NewFieldCommand
                    ?? (_NewFieldCommand = new RelayCommand(
                    () =>
                    {

                        // The solution id defaults to the fixed string here. A selected solution
                        // replaces it only when its SolutionId is not Guid.Empty.
                        MyNode SelectedNode = SelectedDiagramItem as MyNode; string solutionid = "FD140AAF-4DF4-11DD-BD17-0019B9312238";
                        if (SelectedSolution != null){
                            if (SelectedSolution.SolutionId != Guid.Empty)
                            {
                                solutionid = SelectedSolution.SolutionId.ToString("D");
                            }}
                        string tracelabel = "";

                        Uri myUri = null;
                        if (SelectedNode != null) //modify entity
                        {
                            string AttributeId = "";
                            // The node's entity id is read from its first shown attribute, or from
                            // its first hidden attribute when all attributes are hidden; every
                            // attribute of a node carries the same EntityId.
                            if (SelectedNode.Items.Count > 0)
                            {
                                AttributeId = SelectedNode.Items[0].EntityId.ToString("D");
                            }
                            else {
                                AttributeId = SelectedNode.RemovedItems[0].EntityId.ToString("D");
                            }
                            // %7b and %7d are URL-encoded braces. ToString("D") gives the
                            // hyphenated GUID without braces, so the query string ends up carrying
                            // {guid}.
                            myUri = new Uri(ClientScript.GetServerUrl() + "/tools/systemcustomization/attributes/manageAttribute.aspx?appSolutionId=%7b" + solutionid + "%7d&entityId=%7b" + AttributeId+ "%7d");
                            tracelabel = SelectedNode.Name;
                        }
                        else if (SelectedAttribute != null) //modify Attribute
                        {
                            myUri = new Uri(ClientScript.GetServerUrl() + "/tools/systemcustomization/attributes/manageAttribute.aspx?appSolutionId=%7b" + solutionid + "%7d&entityId=%7b" + SelectedAttribute.EntityId.ToString("D") + "%7d");
                            tracelabel = SelectedAttribute.EntityLogicalName;
                        }

                        if (myUri != null)
                        {
                            // Calls the page script function OpenCRMwindow with the URL and a
                            // label, which here is the node name or the attribute's entity logical
                            // name.
                            HtmlPage.Window.Invoke("OpenCRMwindow", new object[]{myUri.ToString(),
                                    tracelabel
                                    }
                            );
                        }
                        

                    }));
            }
        }
        /// <summary>
        /// Reloads one entity's metadata. If the entity is on the diagram, its node is rebuilt at
        /// the same position and size. Otherwise the entity is added back to the pick list. The
        /// first value given to bentity is always replaced, first by GetEntity's return value and
        /// then by the callback's item.
        /// </summary>
        public void RefreshNode(string entityName)
        {
            IsBusy = true;
            EntityClass bentity = new EntityClass("", entityName, false, Guid.Empty);

            bentity = _dataService.GetEntity(entityName, true, "", (item, error) =>
            {
                // Setting Entity also sets the _entity field, which AddEntity reads below.
                Entity = item;
                var MyNodes = from p in MyEntityList where p is MyNode && ((MyNode)p).Name == entityName select p;
                // A LINQ query result is never null, so only the count decides between rebuilding
                // the node and adding the entity to the list.
                if (MyNodes != null && MyNodes.Count() > 0)
                {
                    MyNode node = (MyNode)MyNodes.First();
                    double x = node.Position.X;
                    double y = node.Position.Y;
                    double width = node.Width;
                    double height = node.Height;


                    // The node's lines go with it, or the rebuilt node could not get them back.
                    foreach (var line in MyEntityList.OfType<MyConnection>().Where(c => c.Source.ConnectedNode == node || c.Sink.ConnectedNode == node).ToList())
                        MyEntityList.Remove(line);
                    MyEntityList.Remove(node);
                    // AddEntity reads _entity, which is the Entity that was set at the start of
                    // this callback, and skips self-links by _selectedEntity.
                    _selectedEntity = item;
                    // The argument order is height before width, matching AddEntity's signature. A
                    // null diagram file makes AddRelationship choose free connectors instead of
                    // saved ones.
                    AddEntity(x, y, height, width, null);
                }
                else
                {
                    bentity = item;
                    // The entity is added to the list behind EntityList, which is then replaced by
                    // a copy sorted by SchemaNameSet so the view gets a fresh, ordered collection.
                    _entities.Add(bentity);
                    EntityList = new ObservableCollection<EntityClass>(_entities.OrderBy(ee => ee.SchemaNameSet));
                }

                IsBusy = false;
            });




        }
        /// <summary>
        /// Deletes the selected entity on the server after a browser confirmation. It can run only
        /// for a node whose entity is custom and not managed, and it is re-evaluated whenever
        /// SelectedDiagramItem changes.
        /// </summary>
        RelayCommand _deleteEntityCommand = null;

        /// <summary>
        /// Gets the DeleteEntityCommand.
        /// </summary>
        public RelayCommand DeleteEntityCommand
        {
            get
            {
                return _deleteEntityCommand
                    ?? (_deleteEntityCommand = new RelayCommand(
                    () =>
                    {
                        if (HtmlPage.Window.Confirm("Are you sure you want to delete this entity?"))
                        {


                            MyNode SelectedNode = (MyNode)SelectedDiagramItem;

                            string entityName = SelectedNode.Name;
                            IsBusy = true;

                            // The node is removed only after the server reply, and only when the
                            // delete succeeded. RemoveEntity removes SelectedDiagramItem, so the
                            // deleted node is selected again first.
                            _dataService.DeleteEntity(entityName, (item, error) =>
                            {
                                if (error != null)
                                {
                                    IsBusy = false;
                                    // IsBusy is cleared before the error is rethrown from the
                                    // callback, so the busy indicator does not stay on after a
                                    // failed delete.
                                    throw error;
                                }
                                SelectedDiagramItem = SelectedNode;
                                // RemoveEntity also removes the node's connections, and it puts
                                // the entity back in the pick list only when its own lookup
                                // returns no error.
                                RemoveEntity.Execute(null);
                                IsBusy = false;
                            });


                        }

                    },
                    () =>
                    {
                        return SelectedDiagramItem != null
                            && SelectedDiagramItem is MyNode
                            && ((MyNode)SelectedDiagramItem).IsCustomEntity
                            && !((MyNode)SelectedDiagramItem).IsManagedEntity;
                    }
                    ));
            }
        }
        /// <summary>
        /// Deletes the selected field on the server by entity logical name and attribute logical
        /// name, after a browser confirmation. The node is then rebuilt from fresh metadata through
        /// RefreshNode.
        /// </summary>
        RelayCommand _deleteFieldCommand = null;

        /// <summary>
        /// Gets the DeleteFieldCommand.
        /// </summary>
        public RelayCommand DeleteFieldCommand
        {
            get
            {
                return _deleteFieldCommand
                    ?? (_deleteFieldCommand = new RelayCommand(
                    () =>
                    {

                        if (HtmlPage.Window.Confirm("Are you sure you want to delete this field?"))
                        {

                            MyNode SelectedNode = SelectedDiagramItem as MyNode;

                            string entityName = SelectedAttribute.EntityLogicalName;
                            IsBusy = true;
                            _dataService.DeleteField(SelectedAttribute.EntityLogicalName, SelectedAttribute.Metadata.LogicalName,
                                (item, error) =>
                                {
                                    // The field's entity was read when the click happened.
                                    RefreshNode(entityName);
                                    IsBusy = false;
                                });


                        }
                    },
                    () =>
                    {
                        // The nullable flags are compared with == true and == false, so an
                        // attribute whose IsCustomAttribute or IsManaged is null cannot be
                        // deleted.
                        return SelectedAttribute != null
                            && SelectedAttribute.Metadata.IsCustomAttribute == true
                            && SelectedAttribute.Metadata.IsManaged == false;
                    }
                    ));
            }
        }
        /// <summary>
        /// Opens the edit page of the selected node's entity. Unlike NewFieldCommand, it always
        /// uses the fixed solution id in the URL and ignores SelectedSolution. Selections that are
        /// not nodes do nothing.
        /// </summary>
        RelayCommand _editEnity = null;

        /// <summary>
        /// Gets the EditEntityCommand.
        /// </summary>
        public RelayCommand EditEntityCommand
        {
            get
            {
                return _editEnity
                    ?? (_editEnity = new RelayCommand(
                    () =>
                    {
                        if (SelectedDiagramItem is MyNode)
                        {
                            MyNode SelectedNode = (MyNode)SelectedDiagramItem;
                            string EntityId = "";
                            if (SelectedNode.Items.Count > 0)
                            {

                                EntityId = SelectedNode.Items[0].EntityId.ToString("D");
                            }
                            else
                            {
                                EntityId = SelectedNode.RemovedItems[0].EntityId.ToString("D");
                            }
                            Uri myUri = new Uri(ClientScript.GetServerUrl() + "/tools/systemcustomization/entities/manageentity.aspx?appSolutionId=%7bFD140AAF-4DF4-11DD-BD17-0019B9312238%7d&id=%7b" + EntityId + "%7d");


                            HtmlPage.Window.Invoke("OpenCRMwindow", new object[]{myUri.ToString(),
                         SelectedNode.Name
                         }
                        );
                        }

                    }));


            }
        }

        /// <summary>
        /// Opens the page that creates a new solution. The SelectedSolution setter also runs this
        /// when the picked entry has an empty SolutionId.
        /// </summary>
        RelayCommand _addNewSolution = null;

        /// <summary>
        /// Gets the AddNewSolution command.
        /// </summary>
        public RelayCommand AddNewSolution
        {
            get
            {
                return _addNewSolution
                    ?? (_addNewSolution = new RelayCommand(
                    () =>
                    {
                        Uri myUri = new Uri(ClientScript.GetServerUrl() + "/tools/solution/edit.aspx");
                        HtmlPage.Window.Invoke("OpenCRMwindow", new object[]{myUri.ToString(),
                             ""
                             }
                            );
                    }));
            }
        }

        /// <summary>
        /// Opens the page that creates a new entity in the selected solution or in the fixed
        /// default one. The SelectedEntity setter runs this when the picked entry's LogicalName is
        /// "new".
        /// </summary>
        RelayCommand _addNewEntity = null;

        /// <summary>
        /// Gets the AddNewEntity command.
        /// </summary>
        public RelayCommand AddNewEntity
        {
            get
            {
                return _addNewEntity
                    ?? (_addNewEntity = new RelayCommand(
                    () =>
                    {
                        string solutionid = "FD140AAF-4DF4-11DD-BD17-0019B9312238";
                        if (SelectedSolution != null)
                        {
                            if (SelectedSolution.SolutionId != Guid.Empty)
                            {
                                solutionid = SelectedSolution.SolutionId.ToString("D");
                            }
                        }
                        var myUri = new Uri(ClientScript.GetServerUrl() + "/tools/systemcustomization/entities/manageentity.aspx?appSolutionId=%7b" + solutionid + "%7d");


                        HtmlPage.Window.Invoke("OpenCRMwindow", new object[]{myUri.ToString(),
                             ""
                             }
                            );

                    }));
            }
        }
        RelayCommand _openAttibuteDetails = null;
        /// <summary>
        /// Time in DateTime ticks of the last OpenAttributeDetails execution, used to detect double
        /// clicks. Starting at 0 means the very first click can never count as the second half of a
        /// double click.
        /// </summary>
        public long LastTicks = 0;
        /// <summary>
        /// Gets the OpenAttributeDetails command.
        /// </summary>
        public RelayCommand OpenAttributeDetails
        {
            get
            {
                return _openAttibuteDetails
                    ?? (_openAttibuteDetails = new RelayCommand(
                    () =>
                    {
                        
                        // 3,000,000 ticks of 100 ns each is 0.3 seconds. Two executions 0.2 s
                        // apart differ by 2,000,000 ticks and open the editor. Every execution
                        // records its own time, so a third quick click opens the editor again.
                        if (DateTime.Now.Ticks - LastTicks < 3000000)
                        {
                            EditAttribute();
                        }
                        LastTicks = DateTime.Now.Ticks;

                    }));
            }
        }


        RelayCommand _editAttributeCommand = null;

        /// <summary>
        /// Gets the EditAttributeCommand.
        /// </summary>
        public RelayCommand EditAttributeCommand
        {
            get
            {
                return _editAttributeCommand
                    ?? (_editAttributeCommand = new RelayCommand(
                    () =>
                    {
                        EditAttribute();
                    }));
            }
        }

        /// <summary>
        /// Opens the page for the selected attribute. SelectedAttribute must be set and its
        /// Metadata.MetadataId must have a value; that id becomes attributeId, and the attribute's
        /// EntityId becomes entityId. The fixed solution id is always used here.
        /// </summary>
        private void EditAttribute()
        {

            string solutionid = "FD140AAF-4DF4-11DD-BD17-0019B9312238";

            Uri myUri = new Uri(ClientScript.GetServerUrl() + "/tools/systemcustomization/attributes/manageAttribute.aspx?appSolutionId=%7b" + solutionid + "%7d&attributeId=%7b" + SelectedAttribute.Metadata.MetadataId.Value.ToString("D") + "%7d&entityId=%7b" + SelectedAttribute.EntityId.ToString("D") + "%7d");
            HtmlPage.Window.Invoke("OpenCRMwindow", new object[]{myUri.ToString(),
                                    SelectedAttribute.EntityLogicalName
                                    }
                            );
        }


        /// <summary>
        /// Gets the EditRelationshipCommand.
        /// </summary>
        RelayCommand _editRelationshipCommand = null;
        public RelayCommand EditRelationshipCommand
        {
            get
            {
                return _editRelationshipCommand
                    ?? (_editRelationshipCommand = new RelayCommand(
                    () =>
                    {
                        EditRelationship();
                    }));
            }
        }

        /// <summary>
        /// Opens the relationship page for a selected connection, using its EntityId and
        /// MetadataId. Connections drawn from lookup attributes carry Guid.Empty for both, so their
        /// URL holds empty GUIDs.
        /// </summary>
        private void EditRelationship()
        {
            string solutionid = "FD140AAF-4DF4-11DD-BD17-0019B9312238";
            if (SelectedDiagramItem != null && SelectedDiagramItem is MyConnection)
            {
                Uri myUri = new Uri(ClientScript.GetServerUrl() + "/tools/systemcustomization/relationships/manageRelationship.aspx?appSolutionId=%7b" + solutionid + "%7d&entityId=%7b" + ((MyConnection)SelectedDiagramItem).EntityId.ToString("D") + "%7d&entityRelationshipId=%7b" + ((MyConnection)SelectedDiagramItem).MetadataId.ToString("D") + "%7d");
                HtmlPage.Window.Invoke("OpenCRMwindow", new object[]{myUri.ToString(),
                                    ""
                                    }
                            );
            }
        }
        /// <summary>
        /// Adds the first target entity of the selected lookup attribute, placed to the right of
        /// the node that owns the attribute. Nothing is added when the target is already on the
        /// diagram. Example: an owner node at X = 20 that is 200 wide puts the new 200 × 200 node
        /// at (320, 100).
        /// </summary>
        RelayCommand _AddLookUpentity_Click = null;

        /// <summary>
        /// Gets the AddLookUpentity_Click command.
        /// </summary>
        public RelayCommand AddLookUpentity_Click
        {
            get
            {
                return _AddLookUpentity_Click
                    ?? (_AddLookUpentity_Click = new RelayCommand(
                    () =>
                    {

                        if (SelectedAttribute.Metadata is ERDDiagram.CrmSdk.LookupAttributeMetadata)
                        {
                            ERDDiagram.CrmSdk.LookupAttributeMetadata attr = (ERDDiagram.CrmSdk.LookupAttributeMetadata)SelectedAttribute.Metadata;

                            if (attr.Targets.Count > 0)
                            {
                                // _selectedEntity is set to the target even when the early return
                                // below follows, because AddEntity compares relationship names
                                // against it to skip self-links.
                                _selectedEntity = new EntityClass("", attr.Targets[0], false, SelectedAttribute.EntityId);
                                if (MyEntityList != null)
                                {
                                    var MyNodes = from p in MyEntityList where p is MyNode && ((MyNode)p).Name == attr.Targets[0] select p;
                                    if (MyNodes != null && MyNodes.Count() > 0)
                                    {
                                        return;
                                    }
                                }
                                IsBusy = true;
                                // The value returned by GetEntity is stored first and replaced by
                                // the loaded entity inside the callback, before AddEntity reads
                                // _entity.
                                Entity = _dataService.GetEntity(attr.Targets[0], true, "", (item, error) =>
                                {
                                    Entity = item;

                                    // The owner node is looked up again when the callback runs and
                                    // must still be on the diagram, because First() has nothing to
                                    // fall back on.
                                    MyNode target = (MyNode)MyEntityList.Where(p => p is MyNode && ((MyNode)p).Name == SelectedAttribute.EntityLogicalName).First();
                                    double newx = target.Position.X + target.Width + 100;
                                    AddEntity(newx, 100, 200, 200, null);

                                    IsBusy = false;
                                });

                            }
                        }
                    }));
            }
        }

        #endregion

        private AttributeClass _SelectedAttribute = null;
        /// <summary>
        /// The <see cref="SelectedAttribute" /> property's name.
        /// </summary>
        public const string SelectedAttributePropertyName = "SelectedAttribute";

        /// <summary>
        /// Sets and gets the SelectedAttribute property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public AttributeClass SelectedAttribute
        {
            get
            {
                return _SelectedAttribute;
            }

            set
            {
                if (_SelectedAttribute == value)
                {
                    return;
                }


                _SelectedAttribute = value;
                RaisePropertyChanged(SelectedAttributePropertyName);
                // DeleteFieldCommand's can-execute depends on the selected attribute's flags, so
                // it is re-evaluated whenever the selection changes.
                DeleteFieldCommand.RaiseCanExecuteChanged();
            }
        }


        private SolutionClass _selectedSolution = null;/// <summary>
        /// The <see cref="SelectedSolution" /> property's name.
        /// </summary>
        public const string SelectedSolutionPropertyName = "SelectedSolution";

        /// <summary>
        /// Sets and gets the SelectedSolution property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public SolutionClass SelectedSolution
        {
            get
            {
                return _selectedSolution;
            }

            // Picking an entry whose SolutionId is Guid.Empty opens the new-solution page and
            // clears the selection. The nested set to null runs completely and raises its own
            // notifications first; then this call raises SelectedSolution again, now null, and
            // refreshes GenerateDiagramFromSolution.
            set
            {
                if (_selectedSolution == value)
                {
                    return;
                }


                _selectedSolution = value;
                if (_selectedSolution != null)
                {
                    if (_selectedSolution.SolutionId == Guid.Empty)
                    {
                        AddNewSolution.Execute(null);
                        SelectedSolution = null;
                    }
                }
                RaisePropertyChanged(SelectedSolutionPropertyName);
                GenerateDiagramFromSolution.RaiseCanExecuteChanged();
            }
        }



        /// <summary>
        /// Several methods write this field directly instead of going through SelectedEntity. That
        /// lets AddEntity's self-link checks see the entity being drawn without the setter starting
        /// another metadata load.
        /// </summary>
        private EntityClass _selectedEntity = null;




        /// <summary>
        /// The <see cref="SelectedEntity" /> property's name.
        /// </summary>
        public const string SelectedEntityPropertyName = "SelectedEntity";

        /// <summary>
        /// Sets and gets the SelectedEntity property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public EntityClass SelectedEntity
        {
            get
            {
                return _selectedEntity;
            }

            // A picked entry named "new" opens the new-entity page and clears the selection; any
            // other entry starts loading its metadata into Entity. AddEntity_Click is refreshed
            // afterwards because it can run only while an entity is selected.
            set
            {
                if (_selectedEntity == value)
                {
                    return;
                }


                _selectedEntity = value;
                if (_selectedEntity != null)
                {

                    if (_selectedEntity.LogicalName == "new")
                    {
                        AddNewEntity.Execute(null);
                        SelectedEntity = null;
                    }
                    else
                        ProcessSelectedEntityMetaData(_selectedEntity.LogicalName);
                }
                RaisePropertyChanged(SelectedEntityPropertyName);
                AddEntity_Click.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The <see cref="IsDirty" /> property's name.     
        /// </summary>
        public const string IsDirtyPropertyName = "IsDirty";

        /// <summary>
        /// Set by AddEntity, RemoveEntity, GenerateDiagramFromSolution and ClearEntities_Click, and
        /// cleared by a successful save. SaveDiagram's callback also uses it to decide whether to
        /// save and close the host form.
        /// </summary>
        private bool _isDirty = false;

        /// <summary>
        /// Sets and gets the IsDirty property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }

            set
            {
                if (_isDirty == value)
                {
                    return;
                }

                _isDirty = value;
                RaisePropertyChanged(IsDirtyPropertyName);
            }
        }
        /// <summary>
        /// The <see cref="IsBusy" /> property's name.     
        /// </summary>
        public const string IsBusyPropertyName = "IsBusy";

        /// <summary>
        /// A plain flag, not a count of pending requests: each callback sets it false when it
        /// finishes.
        /// </summary>
        private bool _IsBusy = false;

        /// <summary>
        /// Sets and gets the IsBusy property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _IsBusy;
            }

            set
            {
                if (_IsBusy == value)
                {
                    return;
                }

                _IsBusy = value;
                RaisePropertyChanged(IsBusyPropertyName);
            }
        }


        /// <summary>
        /// Loads the full metadata of the picked entity into Entity, so that AddEntity_Click can
        /// draw it. The returned placeholder is replaced by the callback's item.
        /// </summary>
        private void ProcessSelectedEntityMetaData(string EntityLogicalName)
        {
            IsBusy = true;
            Entity = _dataService.GetEntity(EntityLogicalName, true, "", (item, error) =>
                {
                    Entity = item;
                    IsBusy = false;

                });

        }


        /// <summary>
        /// The <see cref="Entity" /> property's name.
        /// </summary>
        public const string EntityPropertyName = "Entity";

        /// <summary>
        /// The entity that AddEntity draws. DrawNodes and DrawNodesFromSolution assign this field
        /// directly from GetEntity's return value and then set Entity in their callbacks.
        /// </summary>
        private EntityClass _entity = null;

        /// <summary>
        /// Sets and gets the Entity property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public EntityClass Entity
        {
            get
            {
                return _entity;
            }

            set
            {
                if (_entity == value)
                {
                    return;
                }

                _entity = value;
                RaisePropertyChanged(EntityPropertyName);
            }
        }




        /// <summary>
        /// The <see cref="SelectedEntityType" /> property's name.
        /// </summary>
        public const string SelectedEntityTypePropertyName = "SelectedEntityType";

        /// <summary>
        /// The start value is a separate "All" instance that is not in EntityTypeList. The
        /// constructor replaces it with the list's first entry, so the setter's filtering runs
        /// once.
        /// </summary>
        private EntityTypeClass _SelectedEntityType = new EntityTypeClass { TypeName = "All" };

        /// <summary>
        /// Sets and gets the SelectedEntityType property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public EntityTypeClass SelectedEntityType
        {
            get
            {
                return _SelectedEntityType;
            }

            // Rebuilds EntityList from EntitiesOrig as a new collection. "All" copies every
            // entity, "System" keeps non-custom ones and "Custom" keeps custom ones; any other
            // TypeName leaves the list as it is. Setting null stores null and raises nothing,
            // which RemoveEntity uses to force the same filter to run again.
            set
            {
                if (_SelectedEntityType == value)
                {
                    return;
                }


                _SelectedEntityType = value;
                if (_SelectedEntityType != null)
                {
                    if (_SelectedEntityType.TypeName == "All" && EntitiesOrig != null)
                    {
                        EntityList = new ObservableCollection<EntityClass>(EntitiesOrig.Select(ee => ee));
                    }
                    else if (_SelectedEntityType.TypeName == "System")
                    {
                        EntityList = new ObservableCollection<EntityClass>(EntitiesOrig.Where(ee => !ee.IsCustomEntity));
                    }
                    else if (_SelectedEntityType.TypeName == "Custom")
                    {
                        EntityList = new ObservableCollection<EntityClass>(EntitiesOrig.Where(ee => ee.IsCustomEntity));
                    }

                    RaisePropertyChanged(SelectedEntityTypePropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="EntityTypeList" /> property's name.
        /// </summary>
        public const string EntityTypeListPropertyName = "EntityTypeList";

        /// <summary>
        /// The TypeName strings must match the setter's cases exactly, or choosing them filters
        /// nothing.
        /// </summary>
        private ObservableCollection<EntityTypeClass> _EntityTypeList = new ObservableCollection<EntityTypeClass> { 
        new EntityTypeClass{ TypeName="All"},
        new EntityTypeClass{TypeName="Custom"},
        new EntityTypeClass{TypeName="System"}
        };

        /// <summary>
        /// Sets and gets the EntityTypeList property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<EntityTypeClass> EntityTypeList
        {
            get
            {
                return _EntityTypeList;
            }

            set
            {
                if (_EntityTypeList == value)
                {
                    return;
                }


                _EntityTypeList = value;
                RaisePropertyChanged(EntityTypeListPropertyName);
            }
        }
        /// <summary>
        /// The <see cref="EntitiesOrig" /> property's name.
        /// </summary>
        public const string EntitiesOrigPropertyName = "EntitiesOrig";

        /// <summary>
        /// The unfiltered pick list from which the type filter builds EntityList. AddEntity removes
        /// placed entities from it and RemoveEntity adds them back.
        /// </summary>
        private ObservableCollection<EntityClass> _entitiesOrig = null;

        /// <summary>
        /// Sets and gets the EntitiesOrig property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<EntityClass> EntitiesOrig
        {
            get
            {
                return _entitiesOrig;
            }

            set
            {
                if (_entitiesOrig == value)
                {
                    return;
                }


                _entitiesOrig = value;
                RaisePropertyChanged(EntitiesOrigPropertyName);
            }
        }

        private ObservableCollection<SolutionClass> _SolutionList = null;
        /// <summary>
        /// The <see cref="SolutionList" /> property's name.
        /// </summary>
        public const string SolutionListPropertyName = "SolutionList";



        public ObservableCollection<SolutionClass> SolutionList
        {
            get
            {
                return _SolutionList;
            }

            // Unlike most setters here, this one has no equality check and always raises the
            // change.
            private set
            {

                _SolutionList = value;
                RaisePropertyChanged(SolutionListPropertyName);

            }
        }
        /// <summary>
        /// The <see cref="EntityList" /> property's name.
        /// </summary>
        public const string EntityListPropertyName = "EntityList";

        /// <summary>
        /// The filtered pick list shown to the user. The constructor and ClearEntities_Click also
        /// assign it directly from GetEntities' return value.
        /// </summary>
        private ObservableCollection<EntityClass> _entities = null;
        public ObservableCollection<EntityClass> EntityList
        {
            get
            {
                return _entities;
            }

            private set
            {

                _entities = value;

                RaisePropertyChanged(EntityListPropertyName);
            }
        }
        /// <summary>
        /// The <see cref="MyEntityList" /> property's name.
        /// </summary>
        public const string MyEntityListPropertyName = "MyEntityList";

        /// <summary>
        /// Every shape on the canvas, nodes and connections mixed. Connections refer to their nodes
        /// through Source.ConnectedNode and Sink.ConnectedNode, so removing a node also means
        /// removing its connections here.
        /// </summary>
        private ObservableCollection<ShapeBase> _MyEntityList = null;/// <summary>
        /// Sets and gets the MyEntityList property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<ShapeBase> MyEntityList
        {
            get
            {
                return _MyEntityList;
            }

            set
            {
                if (_MyEntityList == value)
                {
                    return;
                }


                _MyEntityList = value;
                RaisePropertyChanged(MyEntityListPropertyName);
            }
        }



        /// <summary>
        /// The <see cref="SelectedDiagramItem" /> property's name.
        /// </summary>
        public const string SelectedDiagramItemPropertyName = "SelectedDiagramItem";

        private ShapeBase _SelectedDiagramItem = null;

        /// <summary>
        /// Sets and gets the SelectedDiagramItem property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ShapeBase SelectedDiagramItem
        {
            get
            {
                return _SelectedDiagramItem;
            }

            set
            {
                if (_SelectedDiagramItem == value)
                {
                    return;
                }


                // DeleteEntityCommand's can-execute reads the selected node's flags, so it is
                // refreshed on every change of selection.
                _SelectedDiagramItem = value;
                RaisePropertyChanged(SelectedDiagramItemPropertyName);
                DeleteEntityCommand.RaiseCanExecuteChanged();
            }
        }



        /// <summary>
        /// The <see cref="WelcomeTitle" /> property's name.
        /// </summary>
        public const string WelcomeTitlePropertyName = "WelcomeTitle";

        private string _welcomeTitle = string.Empty;

        /// <summary>
        /// Sets and gets the WelcomeTitle property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string WelcomeTitle
        {
            get
            {
                return _welcomeTitle;
            }

            set
            {
                if (_welcomeTitle == value)
                {
                    return;
                }


                _welcomeTitle = value;
                RaisePropertyChanged(WelcomeTitlePropertyName);
            }
        }

        private RelayCommand _showAbout = null;

        /// <summary>
        /// Gets the ShowAbout.
        /// </summary>
        public RelayCommand ShowAbout
        {
            get
            {
                return _showAbout
                    ?? (_showAbout = new RelayCommand(
                    () =>
                    {
                        new About().Show();
                    }));
            }
        }

        private readonly IDataService _dataService;

        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel(IDataService dataService)
        {


            // The diagram key comes from the host's "id" init parameter when present, otherwise
            // from a fixed fallback string. Either way DiagramID is non-empty, so the diagram view
            // is the one shown.
            if (Application.Current.Host.InitParams.ContainsKey("id"))
            {
                DiagramID = Application.Current.Host.InitParams["id"].ToString();
            }
            else
            {
                DiagramID = "{C933E430-88AC-E111-A9F1-00155DFE7909}";
            }

            _dataService = dataService;
            IsBusy = true;
            _MyEntityList = new ObservableCollection<ShapeBase>();
            _entity = new EntityClass();

            ERDDiagramFile myRecord = new ERDDiagramFile();
            // The solution list is the collection GetSolutions returns; its callback does nothing.
            _SolutionList = _dataService.GetSolutions((itemSol, error) =>
            {

            }); _entities = _dataService.GetEntities((item, error) =>
                    {
                        // The callback reads _entities, the collection GetEntities returned, and
                        // copies it into EntitiesOrig so the type filter has its source.
                        EntitiesOrig = new ObservableCollection<EntityClass>(_entities.Select(ee => ee));
                        if (!string.IsNullOrEmpty(DiagramID))
                        {
                            // The saved diagram is requested only after entities have arrived,
                            // because drawing it removes placed entities from the pick lists.
                            _dataService.GetDiagramData(DiagramID, (itemNode, errorNode) =>
                            {
                                if (itemNode != null)
                                {
                                    // The diagram XML travels in Title; a blank or whitespace-only
                                    // Title leaves the canvas empty.
                                    if (itemNode.Title.Trim().Length > 0)
                                    {
                                        XmlSerializer serializer = new XmlSerializer(typeof(ERDDiagramFile));
                                        StringReader stringReader = new StringReader(itemNode.Title);
                                        XmlReaderSettings XmlRSettings = new XmlReaderSettings();


                                        using (var reader = XmlReader.Create(stringReader, XmlRSettings))
                                        {
                                            myRecord = (ERDDiagramFile)serializer.Deserialize(reader);
                                        }

                                        // Canvas size is restored before any node is drawn.
                                        LayoutrootHeight = myRecord.Height;
                                        LayoutrootWidth = myRecord.Width;
                                        DrawNodes(myRecord);
                                    }
                                }

                            });

                        }
                        // Cleared as soon as the diagram request is sent, without waiting for its
                        // answer; DrawNodes clears it again after each node.
                        IsBusy = false;

                    });





            _dataService.GetData(
                        (item, error) =>
                        {
                            if (error != null)
                            {
                                return;
                            }
                            // Any error leaves WelcomeTitle at its empty start value.
                            WelcomeTitle = item.Title;
                        });
            // EntityTypeList.First() is the "All" entry, a different instance from the start
            // value, so the setter runs. If EntitiesOrig is still null, its "All" branch leaves
            // EntityList as it is.
            SelectedEntityType = EntityTypeList.First();

        }

        /// <summary>
        /// Draws the saved nodes one at a time. Each call loads the first node's entity, hides the
        /// attributes listed as removed, adds the node at its saved place and size, removes it from
        /// the file's list and calls itself for the rest. Drawing in sequence means each node's
        /// relationships can reach every node drawn before it, and passing diagramFile makes
        /// connections reuse their saved connector indexes.
        /// </summary>
        private void DrawNodes(ERDDiagramFile diagramFile)
        {
            if (diagramFile.Nodes.Count > 0)
            {
                _entity = _dataService.GetEntity(diagramFile.Nodes[0].EntityName, true, "", (entity, error) =>
                {
                    if (entity.Attributes.Count > 0)
                    {
                        if (diagramFile.Nodes[0].RemovedAttributes.Count > 0)
                        {
                            foreach (string attributename in diagramFile.Nodes[0].RemovedAttributes)
                            {
                                // Saved names are matched by SchemaName and moved from Attributes
                                // to RemovedAttributes, which AddEntity turns into the node's
                                // hidden list.
                                AttributeClass itematt = entity.Attributes.Where(ee => ee.SchemaName == attributename).First();
                                entity.Attributes.Remove(itematt); entity.RemovedAttributes.Add(itematt);
                            }
                        }

                        // _selectedEntity is the entity itself, so AddEntity skips many-to-one and
                        // lookup links back to the same entity.
                        _selectedEntity = entity;
                        Entity = entity;
                        AddEntity(diagramFile.Nodes[0].Left, diagramFile.Nodes[0].Top, diagramFile.Nodes[0].Height, diagramFile.Nodes[0].Width, diagramFile);
                        // This consumes the file's Nodes list in place; Connections stays whole so
                        // that later nodes can still look up their saved indexes.
                        diagramFile.Nodes.RemoveAt(0);
                        DrawNodes(diagramFile);
                    }
                    IsBusy = false;
                    // Clearing SelectedEntity through the setter only raises the change and
                    // refreshes AddEntity_Click, because null skips the metadata load.
                    SelectedEntity = null;

                    CheckForScrollBarsVisibility();
                    ScrollHorizontalOffset = 10;
                });

            }
        }



        /// <summary>
        /// Lays solution entities out left to right, 300 units apart, starting at startingPoint. For
        /// example, with a start of 20 the entities land at x = 20, 320 and 620, all at y = 20. The
        /// list is used up as it goes.
        /// </summary>
        private void DrawNodesFromSolution(ObservableCollection<EntityClass> entities, double startingPoint)
        {
            if (entities.Count > 0)
            {
                // Entities are loaded by id, unlike DrawNodes, which loads them by name.
                _entity = _dataService.GetEntityById(entities[0].EntityId, (entity, error) =>
                {
                    if (entity.Attributes.Count > 0)
                    {
                        bool exists = false;
                        foreach (var item in MyEntityList)
                        {
                            if (item is MyNode)
                            {
                                // The duplicate check ignores case, and it has to scan the whole
                                // list because MyEntityList mixes nodes and connections.
                                if (String.Compare(entity.LogicalName, ((MyNode)item).Name, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    exists = true;
                                };
                            }
                        }

                        _selectedEntity = entity;
                        Entity = entity;
                        if (!exists)//Prevents Duplicates
                        {
                            // Each new node gets a fixed 200 × 200 box at y = 20, and the canvas
                            // grows by 300 to make room. Example: three new entities on a 600-wide
                            // canvas leave it 1500 wide.
                            AddEntity(startingPoint, 20, 200, 200, null);
                            LayoutrootWidth = LayoutrootWidth + 300;
                        }
                        // The entity is dropped from the list whether or not it was drawn, and the
                        // next x still moves on by 300. An entity already on the diagram therefore
                        // leaves its slot empty.
                        entities.RemoveAt(0);

                        if (entities.Count == 0)
                        {
                            IsBusy = false;
                            SelectedEntity = null;

                            CheckForScrollBarsVisibility();
                            ScrollHorizontalOffset = 10;
                        }
                        else
                        {
                            DrawNodesFromSolution(entities, startingPoint + 300);
                        }
                    }
                });

            }
        }

        #region DesigneActions
        /// <summary>
        /// Gets the SaveDiagram command.
        /// </summary>

        private RelayCommand _saveDiagram;
        /// <summary>
        /// Writes the diagram to XML and saves it under DiagramID. Nodes store entity name, size,
        /// position and the schema names of hidden attributes. Connections store only their
        /// MetadataId and the connector index at each end, so on load AddRelationship finds a saved
        /// connection by MetadataId and re-creates it only when relationship metadata yields that
        /// id again.
        /// </summary>
        public RelayCommand SaveDiagram
        {
            get
            {
                return _saveDiagram
                    ?? (_saveDiagram = new RelayCommand(
                        () =>
                        {
                            string serializestring = "";
                            IsBusy = true;

                            ERDDiagramFile diagramFile = new ERDDiagramFile();
                            diagramFile.Width = LayoutrootWidth;
                            diagramFile.Height = LayoutrootHeight;

                            diagramFile.Nodes = new ObservableCollection<SimpleNodes>();
                            diagramFile.Connections = new ObservableCollection<SimpleConnection>();
                            foreach (var item in MyEntityList)
                            {
                                if (item is MyNode)
                                {
                                    MyNode node = (MyNode)item;
                                    SimpleNodes snode = new SimpleNodes();
                                    snode.EntityName = node.Name;
                                    snode.Height = node.Height;
                                    snode.Width = node.Width;
                                    snode.Left = node.Position.X;
                                    snode.Top = node.Position.Y;
                                    snode.RemovedAttributes = new List<string>();
                                    foreach (AttributeClass rmeattr in node.RemovedItems)
                                    {
                                        snode.RemovedAttributes.Add(rmeattr.SchemaName);
                                    }
                                    diagramFile.Nodes.Add(snode);
                                }
                                else if (item is MyConnection)
                                {
                                    MyConnection cnode = (MyConnection)item;
                                    SimpleConnection scon = new SimpleConnection();
                                    scon.MetadataId = cnode.MetadataId;
                                    scon.IndexSource = cnode.Source.ConnectorIndex;
                                    scon.indexSink = cnode.Sink.ConnectorIndex;
                                    diagramFile.Connections.Add(scon);
                                }

                            }
                            XmlWriterSettings settings = new XmlWriterSettings();
                            settings.Encoding = new UnicodeEncoding(false, false); // no BOM in a .NET string
                            settings.Indent = false;
                            // The XML declaration is kept in the output string.
                            settings.OmitXmlDeclaration = false;
                            XmlSerializer ser = new XmlSerializer(typeof(ERDDiagramFile));
                            using (StringWriter textWriter = new StringWriter())
                            {
                                using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings))
                                {
                                    ser.Serialize(xmlWriter, diagramFile);
                                }
                                serializestring = textWriter.ToString();
                            }

                            // The parent window's Xrm object is fetched before the asynchronous
                            // save, so the callback can reach the host form.
                            ScriptObject parent = (ScriptObject)HtmlPage.Window.GetProperty("parent");
                            ScriptObject xrm = (ScriptObject)parent.GetProperty("Xrm");
                            _dataService.SaveDiagramData(DiagramID, serializestring, (item, error) =>
                            {
                                IsBusy = false;
                                // A failed save keeps IsDirty and the form open, and shows the error.
                                if (error != null)
                                {
                                    throw error;
                                }
                                if (CloseForm && IsDirty)
                                {
                                    // The form is saved with "saveandclose" only when CloseForm
                                    // was requested and there were unsaved changes. IsDirty is
                                    // cleared before the call so nothing else sees the old state.
                                    ScriptObject page = (ScriptObject)xrm.GetProperty("Page");
                                    ScriptObject data = (ScriptObject)page.GetProperty("data"); ScriptObject entity = (ScriptObject)data.GetProperty("entity");
                                    IsDirty = false;
                                    entity.Invoke("save", "saveandclose");
                                }
                                IsDirty = false; 
                            });
                        }));
            }
        }

        private RelayCommand _removeField;
        /// <summary>
        /// Hides the selected attribute inside its entity's node without deleting anything on the
        /// server. The node is found by the attribute's EntityLogicalName, and the hidden attribute
        /// is kept so it is saved and can be used again.
        /// </summary>
        public RelayCommand RemoveField
        {
            get
            {
                return _removeField
                    ?? (_removeField = new RelayCommand(
                        () =>
                        {

                            var MyNodes = from p in MyEntityList where p is MyNode && ((MyNode)p).Name == SelectedAttribute.EntityLogicalName select p;
                            if (MyNodes != null && MyNodes.Count() > 0)
                            {

                                MyNode node = (MyNode)MyNodes.First();
                                // Moved to RemovedItems first: leaving the shown list unselects it.
                                node.RemovedItems.Add(SelectedAttribute);
                                node.Items.Remove(SelectedAttribute);
                                // Clearing the selection also disables DeleteFieldCommand through
                                // the SelectedAttribute setter.
                                SelectedAttribute = null;



                            }
                        }));
            }
        }

        private RelayCommand _removeRelationship;
        /// <summary>
        /// Removes the selected connection from the canvas only; nothing is sent to the server.
        /// </summary>
        public RelayCommand RemoveRelationship
        {
            get
            {
                return _removeRelationship
                    ?? (_removeRelationship = new RelayCommand(
                        () =>
                        {
                            if (SelectedDiagramItem != null && SelectedDiagramItem is MyConnection)
                            {
                                MyEntityList.Remove(SelectedDiagramItem);
                                SelectedDiagramItem = null;
                            }
                        }));
            }
        }



        private RelayCommand _removeSystemFields;
        /// <summary>
        /// Hides every attribute of the selected node that is neither custom nor the primary id.
        /// SelectedDiagramItem must be a MyNode, and both metadata flags must have values, because
        /// .Value is read on each of them.
        /// </summary>
        public RelayCommand RemoveSystemFields
        {
            get
            {
                return _removeSystemFields
                    ?? (_removeSystemFields = new RelayCommand(
                        () =>
                        {


                            MyNode node = (MyNode)_SelectedDiagramItem;

                            // The attributes are copied first because the loop below removes items
                            // from node.Items, and a collection cannot change while it is being
                            // enumerated.
                            ObservableCollection<AttributeClass> origItems = new ObservableCollection<AttributeClass>();
                            foreach (AttributeClass attr in node.Items)
                            {
                                origItems.Add(attr);
                            }

                            foreach (AttributeClass attr in origItems)
                            {
                                if (!attr.Metadata.IsCustomAttribute.Value && !attr.Metadata.IsPrimaryId.Value)
                                {
                                    node.Items.Remove(attr);
                                    node.RemovedItems.Add(attr);
                                }
                            }
                            // The first remaining attribute becomes the selection, or none when
                            // every attribute was hidden.
                            if (node.Items.Count > 0)
                            {
                                SelectedAttribute = node.Items.First();
                            }
                            else
                            {
                                SelectedAttribute = null;
                            }

                        }));
            }
        }

        RelayCommand _RemoveEntity = null;

        /// <summary>
        /// Gets the RemoveEntity.
        /// </summary>
        public RelayCommand RemoveEntity
        {
            get
            {
                return _RemoveEntity
                    ?? (_RemoveEntity = new RelayCommand(
                    () =>
                    {

                        if (SelectedDiagramItem is MyNode)
                        {
                            // The shape list is copied before the scan because connections are
                            // removed from _MyEntityList inside it.
                            ObservableCollection<ShapeBase> origItems = new ObservableCollection<ShapeBase>();
                            foreach (ShapeBase item in _MyEntityList)
                            {
                                origItems.Add(item);
                            }

                            foreach (var item in origItems)
                            {
                                if (item is MyConnection && ((MyConnection)item).Source.ConnectedNode == (MyNode)SelectedDiagramItem)
                                {
                                    _MyEntityList.Remove(item);
                                }
                                // A connection from the node to itself matches both tests; the
                                // second Remove finds nothing and simply returns false.
                                if (item is MyConnection && ((MyConnection)item).Sink.ConnectedNode == (MyNode)SelectedDiagramItem)
                                {
                                    _MyEntityList.Remove(item);
                                }
                            }
                            IsBusy = true;
                            MyNode node = (MyNode)SelectedDiagramItem;
                            EntityClass bentity = new EntityClass("", node.Name, false, Guid.Empty);
                            bentity = _dataService.GetEntity(node.Name, true, "", (item, error) =>
                            {

                                bentity = item;
                                // An entity the server no longer has (deleted in CRM) stays out.
                                if (error == null)
                                {
                                    _entitiesOrig.Add(bentity);
                                }
                                // Setting null and then restoring the same filter makes the setter
                                // run again on the rebuilt EntitiesOrig, which it would skip if
                                // given an unchanged value.
                                var tt = SelectedEntityType;
                                SelectedEntityType = null;
                                // The rebuilt list is a new collection sorted by SchemaNameSet, so
                                // the entity just added back appears in order.
                                EntitiesOrig = new ObservableCollection<EntityClass>(_entitiesOrig.OrderBy(ee => ee.SchemaNameSet));
                                SelectedEntityType = tt;
                                IsBusy = false;
                            });

                            _MyEntityList.Remove(SelectedDiagramItem);
                            IsDirty = true;
                        }

                    }));
            }
        }

        RelayCommand _AddEntity_Click = null;

        /// <summary>
        /// Gets the AddEntity_Click command.
        /// </summary>
        public RelayCommand AddEntity_Click
        {
            get
            {
                return _AddEntity_Click
                    ?? (_AddEntity_Click = new RelayCommand(
                    () =>
                    {
                        if (MyEntityList != null)
                        {
                            var MyNodes = from p in MyEntityList where p is MyNode && ((MyNode)p).Name == _entity.LogicalName select p;
                            if (MyNodes != null && MyNodes.Count() > 0)
                            {
                                return;
                            }
                        }

                        AddEntity(100, 100, 200, 200, null);
                    },
                    () =>
                    {
                        return SelectedEntity != null;
                    }));
            }
        }

        /// <summary>
        /// Builds a node from _entity and connects it to the nodes already drawn. Callers must set
        /// _entity and _selectedEntity first. A diagram file makes connections reuse saved
        /// connector indexes; null makes them use the first free connectors. The entity is then
        /// removed from both pick lists so it cannot be added twice.
        /// </summary>
        private void AddEntity(double x, double y, double height, double width, ERDDiagramFile diagramFile)
        {
            if (_entity != null)
            {
                IsDirty = true;
                MyNode node = new MyNode();
                node.Text = _entity.SchemaNameSet;
                node.Name = _entity.LogicalName;

                node.IsCustomEntity = _entity.IsCustomEntity;
                node.IsManagedEntity = _entity.IsManagedEntity;

                // Both brushes are opaque: blue for custom entities, dark red for system ones.
                if (node.IsCustomEntity)
                {
                    node.CustomBackground = new SolidColorBrush(Color.FromArgb(255, 55, 55, 192));
                }
                else
                    node.CustomBackground = new SolidColorBrush(Color.FromArgb(255, 92, 12, 12));

                node.Position = new Point(x, y);
                node.Height = height;
                node.Width = width;
                // Hidden attributes are added first, so the node already holds its hidden list
                // when the shown items are filled in.
                foreach (AttributeClass attr in _entity.RemovedAttributes)
                {
                    node.RemovedItems.Add(attr);
                }
                foreach (AttributeClass attr in _entity.Attributes)
                {
                    node.Items.Add(attr);
                }


                _MyEntityList.Add(node);
                // Selecting the new node also refreshes DeleteEntityCommand.
                SelectedDiagramItem = node;


                // The snapshot includes the new node, so self-relationships can find it. The loops
                // below read the snapshot while AddRelationship adds connections to _MyEntityList.
                ObservableCollection<ShapeBase> shapesSnapshot = new ObservableCollection<ShapeBase>();
                foreach (ShapeBase item in _MyEntityList)
                {
                    shapesSnapshot.Add(item);
                }





                foreach (RelationshipClass itemRel in _entity.Relationships_OneToMany)
                {
                    foreach (var item in shapesSnapshot)
                    {
                        if (item is MyNode && ((MyNode)item).Name == itemRel.EntityLogicalName)
                        {
                            // One-to-many: the other node is the source and the new node the sink,
                            // with sink text "1".
                            AddRelationship(item, node, itemRel.EntityRelationshipId, _entity.EntityId, "1", diagramFile, itemRel.SchemaName);
                        }
                    }
                }


                foreach (RelationshipClass itemRel in _entity.Relationships_ManyToOne)
                {
                    foreach (var item in shapesSnapshot)
                    {
                        // Many-to-one: the new node is the source. Links whose other end is
                        // _selectedEntity are skipped, which drops self-references when
                        // _selectedEntity is the entity being drawn.
                        if (item is MyNode && ((MyNode)item).Name == itemRel.EntityLogicalName && 
                            itemRel.EntityLogicalName!=_selectedEntity.LogicalName)
                        {
                            AddRelationship(node, item, itemRel.EntityRelationshipId, _entity.EntityId, "1", diagramFile, itemRel.SchemaName);
                        }
                    }

                }
                foreach (RelationshipClass itemRel in _entity.Relationships_ManyToMany)
                {

                    // Many-to-many shapes are matched by ShapeBase.Name on both the related and
                    // the primary entity. "0..N" puts a cross decorator at the source end as well.
                    var relatedShapes = from e in shapesSnapshot where e.Name == itemRel.EntityLogicalName select e;
                    var primaryShapes = from e in shapesSnapshot where e.Name == itemRel.PrimaryEntity select e;
                    if (relatedShapes.Count() > 0 && primaryShapes.Count() > 0)
                    {
                        AddRelationship(relatedShapes.First(), primaryShapes.First(), itemRel.EntityRelationshipId, _entity.EntityId, "0..N", diagramFile, itemRel.SchemaName);
                    }
                }
                foreach (AttributeClass attr in _entity.Attributes)
                {
                    // Every attribute needs AttributeType to have a value. Lookup attributes are
                    // expected to carry LookupAttributeMetadata, and only their first target is
                    // linked.
                    if (attr.AttributeType.Value == ERDDiagram.CrmSdk.AttributeTypeCode.Lookup)
                    {

                        ERDDiagram.CrmSdk.LookupAttributeMetadata lk = (ERDDiagram.CrmSdk.LookupAttributeMetadata)attr.Metadata;
                        string relatedEntityName = "";
                        if (lk.Targets.Count > 0)
                            relatedEntityName = lk.Targets[0];


                        foreach (var item in shapesSnapshot)
                        {
                            if (item is MyNode && ((MyNode)item).Name == relatedEntityName && 
                                relatedEntityName!=_selectedEntity.LogicalName)
                            {
                                // Lookup links have no relationship ids, so both ids are
                                // Guid.Empty and the lookup's schema name becomes the tooltip.
                                AddRelationship(node, item, Guid.Empty, Guid.Empty, "1", diagramFile, lk.SchemaName);
                            }
                        }
                    }

                }

                // The placed entity is matched by SchemaNameSet in EntityList and by LogicalName
                // in EntitiesOrig; EntityList must not be null here.
                var se = from p in EntityList where p.SchemaNameSet == _entity.SchemaNameSet select p;
                if (se != null && se.Count() > 0)
                {
                    var entityToremove = se.First();
                    EntityList.Remove(entityToremove);
                    if (EntitiesOrig != null)
                    {
                        EntitiesOrig.Remove(EntitiesOrig.Where(ee => ee.LogicalName == entityToremove.LogicalName).First());
                    }

                }

                // The pick list has changed, so AddEntity_Click re-evaluates its can-execute
                // state.
                AddEntity_Click.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Returns the index of the first connector that has no connections, counting from the
        /// start. Example: connection counts 2, 1, 0, 3 give index 2. When every connector is in
        /// use the result equals the number of connectors, and a node with no connectors gives 0.
        /// </summary>
        private int GetSourceIndex(MyNode node)
        {
            int startIndex = 0;
            foreach (IConnector connector in node.Connectors)
            {
                if (connector.Connections.Count == 0)
                {
                    break;
                }
                startIndex++;
            }
            return startIndex;
        }

        /// <summary>
        /// Finds the position in node.Items of the attribute whose SchemaName equals PrimaryEntity,
        /// ignoring case. Failing that, it looks for the attribute whose TargetRecordType plus "id"
        /// matches. Example: with schema names "a", "b", "c", the name "B" gives 1. When neither
        /// pass matches, the result is node.Items.Count.
        /// </summary>
        private int GetAttributeIndex(MyNode node, string PrimaryEntity)
        {
            int rst = 0; Boolean exists = false;
            foreach (AttributeClass attr in node.Items)
            {
                if (String.Compare(attr.SchemaName, PrimaryEntity, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    exists = true;
                    break;
                }
                rst++;

            }
            if (exists == false)
            {
                rst = 0;
                foreach (AttributeClass attr in node.Items)
                {
                    if (String.Compare(attr.TargetRecordType + "id", PrimaryEntity, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        exists = true;
                        break;
                    }
                    rst++;

                }
            }
            return rst;
        }


        /// <summary>
        /// Creates one connection between two nodes, both of which must be MyNode. With a diagram
        /// file, the connector indexes come from the saved connection whose MetadataId matches, and
        /// no connection is made when there is none. Without a file, each end uses its node's first
        /// free connector. No connection is added when _MyEntityList already holds one with the
        /// same MetadataId.
        /// </summary>
        private void AddRelationship(ShapeBase node, ShapeBase itemEntity, Guid metadataID, Guid entityId, string SinkText, ERDDiagramFile diagramFile, string relationName)
        { 


            int PrimaryEntityIndex = 0;
            int RelatedEntityIndex = 0;
            if (diagramFile != null && diagramFile.Connections != null)
            {

                var connectoritem = from e in diagramFile.Connections where e.MetadataId == metadataID select e;
                if (connectoritem != null && connectoritem.Count() > 0)
                {
                    PrimaryEntityIndex = connectoritem.First().IndexSource;
                    RelatedEntityIndex = connectoritem.First().indexSink;
                }else{
                    return;
                }



            }
            else
            {
                PrimaryEntityIndex = GetSourceIndex((MyNode)node);
                RelatedEntityIndex = GetSourceIndex((MyNode)itemEntity);
                if (((MyNode)node).Name == ((MyNode)itemEntity).Name)
                {
                    // For a self-link both ends would get the same free connector, so the sink
                    // moves to the next one. Example: connectors 0 and 1 in use give 2 for the
                    // source and 3 for the sink.
                    RelatedEntityIndex = RelatedEntityIndex + 1;
                }
            }

            MyConnection rst = new MyConnection();
            rst.MetadataId = metadataID;
            rst.EntityId = entityId;
            rst.TooltipText = relationName;
            rst.PathCalculator = new OrthogonalPathCalculator();
            rst.Source.ConnectedNode = (MyNode)node;
            rst.Source.ConnectorIndex = PrimaryEntityIndex;
            // The source end always reads "0..N". Its cross decorator appears only for
            // many-to-many links, while the sink always carries a cross and the given text.
            rst.SourceText = "0..N";
            if (SinkText == "0..N")
            {

                rst.SourceDecorator = LineEndDecoratorType.Cross;
            }
            else
            {
                rst.SourceDecorator = LineEndDecoratorType.None;
            }

            rst.Sink.ConnectedNode = (MyNode)itemEntity;
            rst.Sink.ConnectorIndex = RelatedEntityIndex;
            rst.SinkDecorator = LineEndDecoratorType.Cross;
            rst.SinkText = SinkText;
            var nn = from e in _MyEntityList where e is MyConnection && ((MyConnection)e).MetadataId == metadataID select e;
            if (nn.Count() == 0)
            {
                _MyEntityList.Add(rst);
            }
        }

        private RelayCommand _GenerateDiagramFromSolution;
        /// <summary>
        /// Draws every entity of the selected solution left to right through DrawNodesFromSolution.
        /// It can run only while a solution is selected, and it is re-evaluated by the
        /// SelectedSolution setter.
        /// </summary>
        public RelayCommand GenerateDiagramFromSolution
        {
            get
            {
                return _GenerateDiagramFromSolution
                    ?? (_GenerateDiagramFromSolution = new RelayCommand(
                        () =>
                        {

                            IsBusy = true;

                            ObservableCollection<EntityClass> EntitySolutionList = new ObservableCollection<EntityClass>();
                            // The callback uses EntitySolutionList, the collection returned by
                            // this call, not its item argument. An empty solution just clears
                            // IsBusy.
                            EntitySolutionList = _dataService.GetEntitiesBySolution(SelectedSolution.SolutionId, (item, error) =>
                            {
                                double startingPoint = 20;
                                if (EntitySolutionList.Count > 0)
                                {
                                    DrawNodesFromSolution(EntitySolutionList, startingPoint);

                                }
                                else
                                {
                                    IsBusy = false;
                                }


                            });

                            // The diagram is marked dirty as soon as the request is sent, before
                            // any entity has arrived.
                            IsDirty = true;
                        },
                        () =>
                        {
                            return SelectedSolution != null;
                        }
                    )
                    );
            }
        }

        private RelayCommand _ClearEntities_Click;
        /// <summary>
        /// Empties the canvas, reloads the pick list, resets the type filter and returns the canvas
        /// to 600 × 600. Nothing is deleted on the server.
        /// </summary>
        public RelayCommand ClearEntities_Click
        {
            get
            {
                return _ClearEntities_Click
                    ?? (_ClearEntities_Click = new RelayCommand(
                        () =>
                        {
                            _MyEntityList.Clear();
                            IsBusy = true;

                            EntityList = _dataService.GetEntities((item, error) =>
                            {
                                // EntitiesOrig is copied from EntityList, the collection
                                // GetEntities returned above, so the filter starts from the full
                                // list again.
                                EntitiesOrig = new ObservableCollection<EntityClass>(EntityList.Select(ee => ee));
                                // If the filter already holds this "All" instance, the setter does
                                // nothing, and EntityList stays the unfiltered list from
                                // GetEntities.
                                SelectedEntityType = EntityTypeList.First();
                                LayoutrootWidth = 600;
                                LayoutrootHeight = 600;
                                IsBusy = false;
                            });

                            IsDirty = true;
                        }));
            }
        }
        #endregion

    }
}
