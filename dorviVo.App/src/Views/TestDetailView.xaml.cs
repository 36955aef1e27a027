/*
 * Code-behind for a WPF test-analysis view: it draws center-of-pressure trails and dots over the
 * sole heatmaps, places two draggable range markers over a line chart, and renders that chart to a
 * large bitmap for PDF export. Redraws go through OnUpdateGui, which is called from
 * UserControl_Loaded, OnHeatmapSizeChanged, the view model's UpdateGui event and every change of
 * SoleDataTimestamp; the view model's clock animates that property through OnClockChanged. Each
 * redraw empties the static trail lists, sets the chart cursor time, rebuilds trails and dots from
 * the line chart, then runs the view model's UpdateDataCommand. Dragging a marker runs from
 * onMouseDown through MoveMarkerByMouse to the MarkerMoved event. New marker positions arrive
 * through the LeftMarkerProperty and RightMarkerProperty callbacks, which call UpdateMarker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.IxlaLio;
using dorviVo.IxlaLio.Utils;
using dorviVo.App.Models;
using dorviVo.App.Properties;
using dorviVo.App.Utils.PdfReports;
using dorviVo.App.ViewModels;
using dorviVo.App.Views.Controls;
using dorviVo.Base.Utils;
using Media = System.Windows.Media;

namespace dorviVo.App.Views
{
    public partial class TestDetailView : UserControl
    {
        #region marker dependency properties

        /// <summary>
        /// The three WPF shapes that draw one range marker, plus the knob center used for mouse hit
        /// tests. mKnobCenter is null while the marker is hidden, so a hidden marker can never be
        /// grabbed.
        /// </summary>
        private class MarkerEntity
        {
            public Line mLine;
            public Ellipse mKnob;
            public Rectangle mOverlay;
            public Point? mKnobCenter;
        }

        /// <summary>
        /// on x axis
        /// </summary>
        private const double MARKER_MIN_DISTANCE = 0.005;

        /// <summary>
        /// on x axis
        /// </summary>
        private const double MARKER_KNOB_RADIUS = 5;

        /// <summary>
        /// on x axis
        /// </summary>
        private const double MARKER_KNOB_HIT_RADIUS = 2 * MARKER_KNOB_RADIUS;

        /// <summary>
        /// on x axis
        /// </summary>
        private const double MARKER_KNOB_HIT_RADIUS_SQUARED = MARKER_KNOB_HIT_RADIUS * MARKER_KNOB_HIT_RADIUS;

        /// <summary>
        /// Backing field for SoleDataTimestamp, in milliseconds. OnUpdateGui converts it into the
        /// line chart's cursor time.
        /// </summary>
        private double mSoleDataTimestamp;

        /// <summary>
        /// The WPF device-independent pixel density. BitmapFromLineGraph scales it to get an export
        /// DPI at which the drawing fills the 5100-pixel-wide bitmap.
        /// </summary>
        private const double DPI_SCALING_FACTOR = 96.0;

        /// <summary>
        /// Passed to BitmapHelper.BitmapFromFrameWorkElement when the sole data panel is rendered
        /// for the PDF.
        /// </summary>
        private const double SCALING_FACTOR = 500.0;

        /// <summary>
        /// Raised while a marker is dragged, with the marker type and its clamped position in [0,
        /// 1]. This class does not set LeftMarker or RightMarker itself; new positions come back
        /// only through the dependency property callbacks.
        /// </summary>
        public event EventHandler<MarkerMovedEventArgs> MarkerMoved;

        /// <summary>
        /// Raised by onMediaFailed when the video player fails with one specific inner HResult.
        /// </summary>
        public event EventHandler Wmp10NotAvailable;

        /// <summary>
        /// Created lazily by the first UpdateMarker call that receives this field by ref.
        /// UpdateMarker recognises the left marker by comparing against this reference.
        /// </summary>
        private MarkerEntity mMarkerLeft;

        private MarkerEntity mMarkerRight;
        /// <summary>
        /// The marker being dragged. MoveMarkerByMouse does nothing while it is None.
        /// </summary>
        private MarkerType mMovingMarker;

        /// <summary>
        /// Normalized x position on the chart. Any value outside [0, 1], including the -1 default,
        /// means the marker is hidden.
        /// </summary>
        private double mLeftMarker = -1.0;
        private double mRightMarker = -1.0;

        /// <summary>
        /// CLR wrapper for IsMenuExpandedProperty. The property's change callback copies every new
        /// value into the view model's SideMenuStates.
        /// </summary>
        public bool IsMenuExpanded
        {
            get => (bool)GetValue(IsMenuExpandedProperty);
            set => SetValue(IsMenuExpandedProperty, value);
        }

        /// <summary>
        /// When the viewer resizes, this keeps the focused comment box scrolled into view.
        /// </summary>
        private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (mCommentTextBox.IsFocused)
            {
                mCommentTextBox.BringIntoView();
            }
        }

        /// <summary>
        /// A plain CLR property. Only SoleDataTimestampChanged writes it; setting it directly does
        /// not update SoleDataTimestampProperty and does not redraw.
        /// </summary>
        public double SoleDataTimestamp
        {
            get => mSoleDataTimestamp;
            set
            {
                if (value == mSoleDataTimestamp)
                {
                    return;
                }

                mSoleDataTimestamp = value;
            }
        }

        /// <summary>
        /// Change callback of SoleDataTimestampProperty. Because OnClockChanged animates that
        /// property, this runs on every clock tick and triggers a full redraw at the new time.
        /// </summary>
        private static void SoleDataTimestampChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            if (obj is TestDetailView testDetailView == false)
            {
                return;
            }

            testDetailView.SoleDataTimestamp = (double)args.NewValue;
            // Redraws even though the CLR setter may have skipped an equal value. WPF calls this
            // callback only when the dependency property value actually changed.
            testDetailView.OnUpdateGui(testDetailView, new EventArgs());
        }


        /// <summary>
        /// Plain CLR property fed by leftMarkerChanged. Assigning it moves the drawn marker at once
        /// but leaves LeftMarkerProperty unchanged.
        /// </summary>
        public double LeftMarker
        {
            get => mLeftMarker;
            set
            {
                if (value == mLeftMarker)
                {
                    return;
                }

                mLeftMarker = value;
                // ref lets UpdateMarker create the MarkerEntity and store it straight into
                // mMarkerLeft on first use.
                UpdateMarker(ref mMarkerLeft, mLeftMarker);
            }
        }

        /// <summary>
        /// Forwards the new dependency property value to the CLR property, which repositions the
        /// marker.
        /// </summary>
        private static void leftMarkerChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            (obj as TestDetailView).LeftMarker = (double)args.NewValue;
        }

        /// <summary>
        /// Mirror of LeftMarker for the right marker. MoveMarkerByMouse reads both to keep the two
        /// markers apart.
        /// </summary>
        public double RightMarker
        {
            get => mRightMarker;
            set
            {
                if (value == mRightMarker)
                {
                    return;
                }

                mRightMarker = value;
                UpdateMarker(ref mMarkerRight, mRightMarker);
            }
        }

        /// <summary>
        /// Forwards the new dependency property value to RightMarker.
        /// </summary>
        private static void rightMarkerChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            (obj as TestDetailView).RightMarker = (double)args.NewValue;
        }

        #endregion

        #region COP

        /// <summary>
        /// Each shape owns a trail path and a tick path. Both are re-added to a grid on every
        /// redraw, so each shape can appear in only one grid at a time.
        /// </summary>
        private CenterOfPressureShape mShapeCOPLeft =
            new CenterOfPressureShape(Media.Colors.Black, 1);

        private CenterOfPressureShape mShapeCOPRight =
            new CenterOfPressureShape(Media.Colors.Black, 1);

        /// <summary>
        /// The center shape is drawn at 40% size, shifted down, without ticks, and with a dot on
        /// its newest point.
        /// </summary>
        private CenterOfPressureShape mShapeCOPCenter =
            new CenterOfPressureShape(Media.Colors.Black, 1, true);

        private CenterOfPressureShape mShapeCOPStanceLeft =
            new CenterOfPressureShape(Media.Colors.LightSlateGray, 1);

        private CenterOfPressureShape mShapeCOPStanceRight =
            new CenterOfPressureShape(Media.Colors.LightSlateGray, 1);

        /// <summary>
        /// Trail length used when the view model's GaitCycleDuration is zero.
        /// </summary>
        private static double defaultIntervalMS = 1500.0;

        /// <summary>
        /// Trail point lists hold normalized positions with timestamps. They are static, so all
        /// instances of this view share them. ClearUiData empties left, right and center; the
        /// stance lists are cleared by SetCenterOfPressurePoints.
        /// </summary>
        private static List<Tuple<Point, TimeSpan>> mCenterOfPressureLeft = new List<Tuple<Point, TimeSpan>>();
        private static List<Tuple<Point, TimeSpan>> mCenterOfPressureRight = new List<Tuple<Point, TimeSpan>>();

        private static List<Tuple<Point, TimeSpan>> mCenterOfPressureCenter =
            new List<Tuple<Point, TimeSpan>>();

        private static List<Tuple<Point, TimeSpan>> mCenterOfPressureStanceLeft =
            new List<Tuple<Point, TimeSpan>>();

        private static List<Tuple<Point, TimeSpan>> mCenterOfPressureStanceRight =
            new List<Tuple<Point, TimeSpan>>();

        /// <summary>
        /// Pairs a trail path with a path of short ticks drawn across each trail segment. Both use
        /// the same color and stroke thickness.
        /// </summary>
        private class CenterOfPressureShape
        {
            public Path PathCOP = new Path();
            public Path PathCOPCross = new Path();
            public bool IsCenter = false;

            public CenterOfPressureShape(Media.Color color, double thickness = 1, bool IsCenter = false)
            {
                this.IsCenter = IsCenter;

                PathCOP.Stroke = new Media.SolidColorBrush(color);
                PathCOP.StrokeThickness = thickness;
                PathCOPCross.Stroke = new Media.SolidColorBrush(color);
                PathCOPCross.StrokeThickness = thickness;
            }
        }

        #endregion COP

        #region /// _____ C O N S T R U C T I O N _____ ///

        /// <summary>
        /// Wires up the offset slider text, restores the side menu state, and subscribes to view
        /// model events when the DataContext is set.
        /// </summary>
        public TestDetailView()
        {
            InitializeComponent();

            // set function to convert int (value of offset from video to analysis) to string
            mOffsetSlider.ValueConverter = x =>
            {
                // The slider value is scaled by 10000 into milliseconds. For example, x = -0.125
                // gives -1250 ms, so timestamp is -125 and the label text is "-1.25". The custom
                // TimeSpan format drops the sign, so a literal minus is added when timestamp is
                // negative.
                var time = TimeSpan.FromMilliseconds(x * 10000.0);
                // Writes the conversion to the console output.
                Console.WriteLine(time.TotalSeconds + " -> " + (int)(time.TotalSeconds * 100));
                var timestamp = (int)(time.TotalSeconds * 100);
                var ts = time.ToString((timestamp < 0 ? "\\-" : "") + "s\\.ff",
                                       CultureInfo.InvariantCulture);
                return Properties.Resources.TestDetail_Label_Video_Data_Offset + " " + ts
                                                                           + " " +
                                                                           Properties.Resources.TestDetail_Unit_Sec;
            };

            // set menu expanded
            var testModel = SimpleIoc.Default.GetInstance<TestModel>();
            // Setting the property fires its change callback. The callback returns early while no
            // TestDetailViewModel is the DataContext yet.
            IsMenuExpanded = testModel.SideMenuStates.IsMenuExpanded;
            if (testModel.IsCompare || !IsMenuExpanded)
            {
                // In compare mode, or when the menu was saved as collapsed, the menu is hidden
                // with no visible animation.
                mHideMenuInstantlyStoryboard.Begin();
            }

            // register bindings once, as soon as the viewmodel is assigned
            DataContextChanged += (sender, args) =>
            {
                // Only a TestDetailViewModel is accepted. A null or other DataContext leaves the
                // handlers as they are.
                if (args.NewValue is TestDetailViewModel viewModel == false)
                {
                    return;
                }

                // Each view model that is assigned gets these three handlers attached. Nothing
                // here detaches them from an earlier view model.
                viewModel.ClockChanged += OnClockChanged;
                viewModel.UpdateGui += OnUpdateGui;
                viewModel.ManualOffsetChanged += onManualOffsetChanged;
            };
        }

        #endregion CONSTRUCTION

        /// <summary>
        /// opening a test for analysis.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // By load time the grids have real ActualWidth and ActualHeight values, which every
            // drawing method uses.
            OnUpdateGui(this, new EventArgs());
        }

        /// <summary>
        /// Leaves the stance lists alone; SetCenterOfPressurePoints rebuilds those itself. After
        /// this, AddCenterOfPressurePoints starts each redraw from an empty trail.
        /// </summary>
        private void ClearUiData()
        {
            mCenterOfPressureLeft.Clear();
            mCenterOfPressureRight.Clear();
            mCenterOfPressureCenter.Clear();
        }

        /// <summary>
        /// Update the marker
        /// </summary>
        /// <param name="marker">marker to update</param>
        /// <param name="pos">marker position (x value) in range [0, 1]</param>
        private void UpdateMarker(ref MarkerEntity marker, double pos)
        {
            // All three stay null on the first call; the creation block below fills them in.
            var line = marker?.mLine;
            var knob = marker?.mKnob;
            var overlay = marker?.mOverlay;

            // if this is the first time the function is called
            if (marker == null)
            {
                // marker is the caller's field passed by ref, so this assignment stores the new
                // entity in mMarkerLeft or mMarkerRight directly.
                marker = new MarkerEntity();

                // prepare data
                marker.mOverlay = new Rectangle();
                // The overlay greys out the chart area outside the selected range. It spans all
                // grid rows and columns and is positioned only by its margin.
                overlay = marker.mOverlay;
                overlay.Stroke = null;
                // Only the RGB of the stLightGrey resource is used. Alpha is set to 0.6 so the
                // chart stays visible through the overlay.
                var lightGreyBrush = Application.Current.TryFindResource("stLightGrey") as Media.SolidColorBrush;
                overlay.Fill =
                new Media.SolidColorBrush(Media.Color.FromScRgb(0.6f, lightGreyBrush.Color.ScR,
                                                                lightGreyBrush.Color.ScG, lightGreyBrush.Color.ScB));
                
                overlay.HorizontalAlignment = HorizontalAlignment.Stretch;
                overlay.VerticalAlignment = VerticalAlignment.Stretch;
                // Mouse clicks pass through the overlay to the chart and background.
                overlay.IsHitTestVisible = false;

                // add to grid
                mBackground.Children.Add(overlay);
                Panel.SetZIndex(overlay, 1);
                Grid.SetRowSpan(overlay, mBackground.RowDefinitions.Count);
                Grid.SetColumnSpan(overlay, mBackground.ColumnDefinitions.Count);

                // prepare data
                marker.mLine = new Line();
                line = marker.mLine;
                // A vertical line. Its Y1 and Y2 are set again on every call to match the chart.
                line.StrokeThickness = 2.0;
                line.Stroke = Media.Brushes.Black;
                line.StrokeEndLineCap = Media.PenLineCap.Round;

                // add to grid
                mBackground.Children.Add(line);
                Panel.SetZIndex(line, 2);
                Grid.SetRowSpan(line, mBackground.RowDefinitions.Count);
                Grid.SetColumnSpan(line, mBackground.ColumnDefinitions.Count);

                // prepare data
                marker.mKnob = new Ellipse();
                knob = marker.mKnob;
                knob.StrokeThickness = 2.0;
                knob.Stroke = Media.Brushes.Black;
                knob.Fill = Media.Brushes.Transparent;
                // The drawn diameter equals MARKER_KNOB_HIT_RADIUS (10), so the visible radius is
                // 5 and clicks up to twice that radius still count as hits.
                knob.Width = MARKER_KNOB_HIT_RADIUS;
                knob.Height = MARKER_KNOB_HIT_RADIUS;
                // Top-left alignment makes the margin an absolute offset within the grid.
                knob.HorizontalAlignment = HorizontalAlignment.Left;
                knob.VerticalAlignment = VerticalAlignment.Top;

                // add to grid
                mBackground.Children.Add(knob);
                Panel.SetZIndex(knob, 3);
                Grid.SetRowSpan(knob, mBackground.RowDefinitions.Count);
                Grid.SetColumnSpan(knob, mBackground.ColumnDefinitions.Count);
            }

            // position is styled with grid margins, so we just need coordinates

            var mat = mLineChart
                     .TransformToAncestor(mBackground); // translate to relative position, not screen
            // Chart corners in mBackground coordinates, because the marker shapes live in
            // mBackground.
            var topLeft = mat.Transform(new Point(0, 0));
            var bottomRight = mat.Transform(
                                            new Point(mLineChart.ActualWidth, mLineChart.ActualHeight));

            var mainMargin = mLineChart.Margin;
            // The inner border's margins mark the plotted area inside the chart control. Left and
            // right set the span of the x axis.
            var borderMargin = mLineChart.mBorderTopRight.Margin;

            var leftMargin = borderMargin.Left;
            var rightMargin = borderMargin.Right;

            topLeft.X += leftMargin;
            bottomRight.X -= rightMargin;

            // Fixed pixel insets for the line ends. The line starts 2 px below the chart top and
            // stops 6 px above the bottom border margin.
            var topMargin = 2.0;
            var bottomMargin = 6.0;

            var y1 = topLeft.Y + topMargin;
            var y2 = bottomRight.Y - (borderMargin.Bottom - bottomMargin);

            // Y is updated before the range check, so the line always fits the current chart
            // height.
            line.Y1 = y1;
            line.Y2 = y2;

            // prevent display of marker outside of chart's visible x axis
            if (pos < 0.0 || pos > 1.0)
            {
                // invisible marker
                line.Visibility = Visibility.Hidden;
                // Clearing the knob center removes the marker from hit tests in onMouseDown.
                knob.Visibility = Visibility.Hidden;
                overlay.Visibility = Visibility.Hidden;
                marker.mKnobCenter = null;
                return;
            }

            // interpolate marker's x position in pixels
            var x = topLeft.X + (bottomRight.X - topLeft.X) * pos;

            // x is a linear interpolation over the plotted span. With the left edge at 50, the
            // right edge at 650 and pos 0.25, x = 50 + 600 * 0.25 = 200.
            line.X1 = x;
            line.X2 = x;
            line.Visibility = Visibility.Visible;

            // Puts the knob's circle centered on the line and just above its top end.
            var knobX = x - MARKER_KNOB_HIT_RADIUS / 2;
            var knobY = y1 - MARKER_KNOB_HIT_RADIUS;
            knob.Margin = new Thickness(knobX, knobY, 0, 0);
            knob.Visibility = Visibility.Visible;

            // Must match the knob layout above: center x, and y1 minus the visible radius of 5.
            marker.mKnobCenter = new Point(x, y1 - MARKER_KNOB_HIT_RADIUS / 2);
            // The reference check works because the first call's ref assignment made marker the
            // same object as mMarkerLeft.
            if (marker.Equals(mMarkerLeft))
            {
                // Percentage: 100 - x
                overlay.Margin = new Thickness(topLeft.X, topLeft.Y + borderMargin.Top,
                                               bottomRight.X + rightMargin - x + mainMargin.Right,
                                               borderMargin.Bottom + mainMargin.Bottom);
            }
            else
            {
                // Percentage: x
                overlay.Margin = new Thickness(x, topLeft.Y + borderMargin.Top, rightMargin + mainMargin.Right,
                                               borderMargin.Bottom + mainMargin.Bottom);
            }

            // Both branches set a margin that leaves the overlay covering one side only: from the
            // chart's left edge to x for the left marker, and from x to the right edge for the
            // right marker.
            overlay.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Returns the squared distance in distance, so callers can compare two knobs without a
        /// square root. A hidden knob gives -1 and never hits. Example: with the knob at (100, 20)
        /// and the mouse at (106, 28), distance is 36 + 64 = 100, which is not below 100, so it is
        /// a miss.
        /// </summary>
        private bool IsMarkerKnobHit(Point? center, Point mouse, out double distance)
        {
            if (center != null)
            {
                // pythagoras
                distance = Math.Pow(center.Value.X - mouse.X, 2) + Math.Pow(center.Value.Y - mouse.Y, 2);
                // Strictly less than: a point exactly 10 px away is outside the knob.
                return distance < MARKER_KNOB_HIT_RADIUS_SQUARED;
            }

            distance = -1.0;
            return false;
        }

        /*
        ///
        /// EVENT HANDLERS
        ///
        */

        private void OnClockChanged(object sender, ClockChangedEventArgs args)
        {
            // Animates SoleDataTimestampProperty with the view model's data clock. Each animated
            // value reaches SoleDataTimestampChanged and redraws.
            ApplyAnimationClock(SoleDataTimestampProperty, args.SoleDataClock);
            // The video player follows its own clock, so video and data can run with an offset.
            mVideoPlayer.Clock = args.VideoClock;
        }

        /// <summary>
        /// Redraws everything that depends on the current time, in this order: trails, center dot,
        /// left and right dots, then the view model's balance data update.
        /// </summary>
        private void OnUpdateGui(object sender, EventArgs args)
        {
            // check if we're allowed to update the gui
            if (DataContext is TestDetailViewModel viewModel == false)
            {
                // Stops in an attached debugger when called without a TestDetailViewModel, then
                // skips the redraw.
                Debugger.Break();
                return;
            }

            ClearUiData();

            // update cursor position
            if (viewModel.LineChart != null)
            {
                // The chart cursor must be set first. AddCenterOfPressurePoints,
                // SetCenterOfPressurePoints and the Draw*COPPoint methods all read LineChart's
                // current timestamp or current values.
                viewModel.LineChart.CurrentTimestamp = TimeSpan.FromMilliseconds(SoleDataTimestamp);
                viewModel.LineChart.UpdateVerticalIndicator(false);
            }

            // Trails are skipped in the Basic and Demo app variants. The dots below are drawn in
            // every variant.
            if (SimpleIoc.Default.GetInstance<IAppVariant>().IsNotAppVariantAny(AppVariantType.Basic,
                                                                                AppVariantType.Demo))
            {
                DrawCenterOfPressure();
            }

            DrawCenterCOPPoint();
            DrawLeftCOPPoint();
            DrawRightCOPPoint();
            DrawBalanceData();
        }

        /// <summary>
        /// The slider shows the negated view model offset. onOffsetValueChanged negates it back, so
        /// for example an offset of 0.3 puts the slider at -0.3.
        /// </summary>
        private void onManualOffsetChanged(object sender, ValueChangedEventArgs e)
        {
            mOffsetSlider.SetPosition(-e.NewValue);
        }

        /// <summary>
        /// Trail length in milliseconds: the gait cycle duration, or 1500 when that duration is
        /// zero.
        /// </summary>
        private double getIntervalMS()
        {
            var dataContext = DataContext as TestDetailViewModel;

            // The DataContext is not null-checked here. Callers reach this only after confirming a
            // TestDetailViewModel.
            return dataContext.GaitCycleDuration.TotalMilliseconds == 0
                    ? defaultIntervalMS
                    : dataContext.GaitCycleDuration.TotalMilliseconds;
        }

        /// <summary>
        /// Appends new points, then keeps only those in the window [max(now - interval, range
        /// start), min(now, range end)]. Example: now 5000, interval 1200 and range (4200, 4800)
        /// keep timestamps 4200 through 4800. allowedRange is only read.
        /// </summary>
        private void AddCenterOfPressurePoints(List<Tuple<Point, TimeSpan>> newPoints,
            ref List<Tuple<Point, TimeSpan>> destinationPoints, ref Tuple<TimeSpan, TimeSpan> allowedRange)
        {
            var currentTimestamp = (DataContext as TestDetailViewModel).LineChart
                                                                       .CurrentTimestamp;
            var oldestAllowedTimestamp = Math.Max(currentTimestamp.TotalMilliseconds - getIntervalMS(),
                                                  allowedRange.Item1.TotalMilliseconds);
            var newestAllowedTimestamp = Math.Min(currentTimestamp.TotalMilliseconds,
                                                  allowedRange.Item2.TotalMilliseconds);

            destinationPoints.AddRange(newPoints);
            // The bounds are inclusive because RemoveAll drops only points strictly outside them.
            destinationPoints.RemoveAll(
                                        destinationPoint =>
                                        destinationPoint.Item2.TotalMilliseconds <
                                        oldestAllowedTimestamp ||
                                        destinationPoint.Item2.TotalMilliseconds >
                                        newestAllowedTimestamp);
        }

        /// <summary>
        /// Replaces destinationPoints with the points of newPoints inside allowedRange. When
        /// useRangeOnly is false, the window is also narrowed to the trailing interval ending at
        /// the current cursor time, as in AddCenterOfPressurePoints.
        /// </summary>
        private void SetCenterOfPressurePoints(List<Tuple<Point, TimeSpan>> newPoints,
            ref List<Tuple<Point, TimeSpan>> destinationPoints, ref Tuple<TimeSpan, TimeSpan> allowedRange,
            bool useRangeOnly)
        {
            var currentTimestamp = (DataContext as TestDetailViewModel).LineChart
                                                                       .CurrentTimestamp;
            var oldestAllowedTimestamp = allowedRange.Item1.TotalMilliseconds;
            var newestAllowedTimestamp = allowedRange.Item2.TotalMilliseconds;
            // DrawCenterOfPressure passes true when the trail already has points, so the grey
            // stance path then shows the whole selected stance segment.
            if (!useRangeOnly)
            {
                oldestAllowedTimestamp = Math.Max(currentTimestamp.TotalMilliseconds - getIntervalMS(),
                                                  oldestAllowedTimestamp);
                newestAllowedTimestamp = Math.Min(currentTimestamp.TotalMilliseconds,
                                                  newestAllowedTimestamp);
            }

            // Clearing here is what resets the stance lists, which ClearUiData does not touch.
            destinationPoints.Clear();
            destinationPoints.AddRange(newPoints.FindAll(
                                                         destinationPoint =>
                                                         destinationPoint.Item2.TotalMilliseconds >=
                                                         oldestAllowedTimestamp &&
                                                         destinationPoint.Item2.TotalMilliseconds <=
                                                         newestAllowedTimestamp));
        }

        /// <summary>
        /// Maps normalized points (0 to 1) into the grid's area inside margin, then strokes the
        /// trail and, for foot shapes, a short tick at each earlier point. Example: grid width 200
        /// with 20 px margins on each side gives copWidth 160 and copLeft 20, so X = 0.5 lands at
        /// 100.
        /// </summary>
        private void DrawCenterOfPressurePoints(ref Grid destinationGrid, ref CenterOfPressureShape shapeCOP,
            List<Tuple<Point, TimeSpan>> points, Thickness margin)
        {
            // An empty list adds nothing to the grid, so stale paths are not shown.
            if (points.Count == 0)
            {
                return;
            }

            var horizontalMargin = margin.Left + margin.Right;
            var verticalMargin = margin.Top + margin.Bottom;
            // The center cyclogram uses 40% of the area and is moved down by 7% of the grid
            // height.
            var scaleWidthAndHeight = shapeCOP.IsCenter ? 0.4 : 1;
            var copWidth = (destinationGrid.ActualWidth - horizontalMargin) * scaleWidthAndHeight;
            var copHeight = (destinationGrid.ActualHeight - verticalMargin) * scaleWidthAndHeight;

            var copLeft = (destinationGrid.ActualWidth - copWidth) / 2;
            var copTop = (destinationGrid.ActualHeight - copHeight) / 2 +
                         (shapeCOP.IsCenter ? destinationGrid.ActualHeight * 0.07 : 0.0);

            // These paths are re-added on every redraw. WPF allows one parent per element, so
            // callers clear the grid's Children first.
            destinationGrid.Children.Add(shapeCOP.PathCOP);
            destinationGrid.Children.Add(shapeCOP.PathCOPCross);

            // The figure starts at the first point. The first loop pass draws a zero-length
            // segment to that same point and, since lastPoint is the same tuple, no tick.
            var lastPoint = points.First();
            var streamGeoCOP = new Media.StreamGeometry();
            var streamGeoCOPCross = new Media.StreamGeometry();
            using (var context = streamGeoCOP.Open())
            using (var contextCross = streamGeoCOPCross.Open())
            {
                // The figure is filled but open, and the segment flags mark each segment as
                // stroked.
                context.BeginFigure(new Point(copLeft + copWidth * lastPoint.Item1.X,
                                              copTop + copHeight * lastPoint.Item1.Y), true, false);

                foreach (var pointData in points)
                {
                    context.LineTo(
                                   new Point(copLeft + copWidth * pointData.Item1.X,
                                             copTop + copHeight * pointData.Item1.Y), true, false);

                    // cross
                    if (!shapeCOP.IsCenter && lastPoint != pointData)
                    {
                        // The tick is 2 * 3 = 6 px long. Atan2 is called with (deltaX, deltaY), so
                        // the offset (cos, -sin) is perpendicular to the segment in normalized
                        // coordinates.
                        var crossSize = 3;
                        var deltaX = lastPoint.Item1.X - pointData.Item1.X;
                        var deltaY = lastPoint.Item1.Y - pointData.Item1.Y;
                        var alpha = Math.Atan2(deltaX, deltaY);
                        var x = Math.Cos(alpha) * crossSize;
                        var y = Math.Sin(alpha) * crossSize;
                        // The tick is centered on the previous point, not on the current one.
                        contextCross.BeginFigure(
                                                 new Point(copLeft + copWidth * lastPoint.Item1.X + x,
                                                           copTop + copHeight * lastPoint.Item1.Y - y), true,
                                                 false);
                        contextCross.LineTo(
                                            new Point(copLeft + copWidth * lastPoint.Item1.X - x,
                                                      copTop + copHeight * lastPoint.Item1.Y + y), true,
                                            false);
                    }

                    // Carried forward so the next pass can compute its segment direction. After
                    // the loop it holds the newest point, which the center dot uses.
                    lastPoint = pointData;
                }
            }

            // Freezing makes each finished geometry read-only before it is assigned to its path.
            streamGeoCOP.Freeze();
            shapeCOP.PathCOP.Data = streamGeoCOP;
            streamGeoCOPCross.Freeze();
            shapeCOP.PathCOPCross.Data = streamGeoCOPCross;

            // add last point
            if (shapeCOP.IsCenter)
            {
                // previous cop point on center grid
                destinationGrid.Children.Add(new Ellipse
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    Width = 6,
                    Height = 6,
                    Fill = new Media.SolidColorBrush(Media.Colors.Black),
                    Margin = new Thickness(copLeft + copWidth * lastPoint.Item1.X - 3,
                                           copTop + copHeight * lastPoint.Item1.Y - 3, 0, 0)
                });
            }

            // When IsCenter is false, only the paths were added.
            return;
        }

        /// <summary>
        /// Picks the stance segment for the cursor time: the segment containing it, else the
        /// segment before the gap it falls in, else the last segment. An empty or null list gives
        /// (0, 0). The gap test assumes segments in ascending order. Example: with (1000, 1600) and
        /// (2200, 2800), time 1900 gives (1000, 1600) and time 500 gives (0, 0).
        /// </summary>
        private Tuple<TimeSpan, TimeSpan> SelectTimeSegment(
            List<Tuple<TimeSpan, TimeSpan>> segments, TimeSpan currentTimestamp)
        {
            // The zero range is both the starting "previous segment" and the result when no
            // segment matches. With this range the trail keeps only points at time 0.
            var lastSegment = new Tuple<TimeSpan, TimeSpan>(TimeSpan.FromMilliseconds(0.0),
                                                            TimeSpan.FromMilliseconds(0.0));

            if (segments != null)
            {
                var currentMS = currentTimestamp.TotalMilliseconds;
                foreach (var segment in segments)
                {
                    // Both bounds are inclusive.
                    if (currentMS >= segment.Item1.TotalMilliseconds)
                    {
                        if (currentMS <= segment.Item2.TotalMilliseconds)
                        {
                            return segment;
                        }
                    }

                    // On the first pass lastSegment is (0, 0), so a time before the first segment
                    // returns that zero range.
                    if (currentMS > lastSegment.Item2.TotalMilliseconds &&
                        currentMS < segment.Item1.TotalMilliseconds)
                    {
                        return lastSegment;
                    }

                    lastSegment = segment;
                }
            }

            // Reached for times after every segment, which selects the last one.
            return lastSegment;
        }

        /// <summary>
        /// Rebuilds the left and right foot trails, limited to the current stance segment, and the
        /// center trail, limited only by the trailing interval. Each part runs only when its
        /// visibility flag is on.
        /// </summary>
        private void DrawCenterOfPressure()
        {
            if (!(DataContext is TestDetailViewModel viewModel) || viewModel.LineChart == null)
            {
                return;
            }

            // The window is truncated to whole milliseconds for GetCenterOfPressureData.
            var graphDurationMS = (ulong)getIntervalMS();

            if (viewModel.IsLeftCOPLineVisible)
            {
                // options (still mCenterOfPressureLeft.Count) 
                var leftLastStanceRange = SelectTimeSegment(viewModel.LineChart.LeftStanceSegments,
                                                            viewModel.LineChart.CurrentTimestamp);

                // The trail holds the last interval's COP data clipped to the selected stance
                // segment.
                AddCenterOfPressurePoints(
                                          viewModel.LineChart.GetCenterOfPressureData(
                                                                                      graphDurationMS,
                                                                                      Analyzer.SoleSelection
                                                                                              .Left),
                                          ref mCenterOfPressureLeft, ref leftLastStanceRange);

                // The grey stance path comes from the full LeftCOPData of the same segment. Its
                // extent depends on whether the trail has points, as explained in
                // SetCenterOfPressurePoints.
                SetCenterOfPressurePoints(viewModel.LineChart.LeftCOPData, ref mCenterOfPressureStanceLeft,
                                          ref leftLastStanceRange, mCenterOfPressureLeft.Count > 0);

                // Clearing must come before drawing, because the shape paths are re-added and can
                // have only one parent.
                mLeftCenterOfPressure.Children.Clear();
                // Half the size difference between grid and heatmap. Trails then line up with the
                // heatmap image centered in the same grid.
                var horizontalMargin = (mLeftCenterOfPressure.ActualWidth - mLeftHeatmap.ActualWidth) / 2;
                var verticalMargin = (mLeftCenterOfPressure.ActualHeight - mLeftHeatmap.ActualHeight) / 2;
                Thickness margin = new Thickness(horizontalMargin, verticalMargin, horizontalMargin, verticalMargin);
                // The stance path is added first, so the black trail is drawn above it.
                DrawCenterOfPressurePoints(ref mLeftCenterOfPressure, ref mShapeCOPStanceLeft,
                                           mCenterOfPressureStanceLeft, margin);
                DrawCenterOfPressurePoints(ref mLeftCenterOfPressure, ref mShapeCOPLeft,
                                           mCenterOfPressureLeft, margin);
            }

            // Same steps as the left side, using the right stance segments and data.
            if (viewModel.IsRightCOPLineVisible)
            {
                // options (still mCenterOfPressureRight.Count)
                var rightLastStanceRange = SelectTimeSegment(viewModel.LineChart.RightStanceSegments,
                                                             viewModel.LineChart.CurrentTimestamp);

                AddCenterOfPressurePoints(
                                          viewModel.LineChart.GetCenterOfPressureData(
                                                                                      graphDurationMS,
                                                                                      Analyzer.SoleSelection
                                                                                              .Right),
                                          ref mCenterOfPressureRight, ref rightLastStanceRange);

                SetCenterOfPressurePoints(viewModel.LineChart.RightCOPData, ref mCenterOfPressureStanceRight,
                                          ref rightLastStanceRange, mCenterOfPressureRight.Count > 0);

                mRightCenterOfPressure.Children.Clear();
                var horizontalMargin = (mRightCenterOfPressure.ActualWidth - mRightHeatmap.ActualWidth) / 2;
                var verticalMargin = (mRightCenterOfPressure.ActualHeight - mRightHeatmap.ActualHeight) / 2;
                Thickness margin = new Thickness(horizontalMargin, verticalMargin, horizontalMargin, verticalMargin);
                DrawCenterOfPressurePoints(ref mRightCenterOfPressure, ref mShapeCOPStanceRight,
                                           mCenterOfPressureStanceRight, margin);
                DrawCenterOfPressurePoints(ref mRightCenterOfPressure, ref mShapeCOPRight,
                                           mCenterOfPressureRight, margin);
            }

            // The cyclogram has no stance path. Its range runs from 0 to TimeSpan.MaxValue, so
            // only the trailing interval limits the points.
            if (viewModel.IsCyclogramVisible)
            {
                // options (still mCenterOfPressureCenter.Count)
                var centerLastStanceRange = new Tuple<TimeSpan, TimeSpan>(
                                                                          TimeSpan.FromMilliseconds(0.0),
                                                                          TimeSpan.MaxValue);

                AddCenterOfPressurePoints(
                                          viewModel.LineChart.GetCenterOfPressureData(
                                                                                      graphDurationMS,
                                                                                      Analyzer.SoleSelection
                                                                                              .Both),
                                          ref mCenterOfPressureCenter, ref centerLastStanceRange);

                // No margin is used here; the 40% scaling in DrawCenterOfPressurePoints sets its
                // size instead.
                mCenterOfPressure.Children.Clear();
                DrawCenterOfPressurePoints(ref mCenterOfPressure, ref mShapeCOPCenter,
                                           mCenterOfPressureCenter, new Thickness(0, 0, 0, 0));
            }

            return;
        }

        /// <summary>
        /// Places one COP dot and its two background circles inside grid. cop is normalized to the
        /// area left after margin, scaled by areaScale and centered, plus the offsets. The
        /// background diameter grows linearly with copValue.
        /// </summary>
        private static void DrawCOPPoint(Point cop, double copValue, Grid grid, Ellipse point,
            Ellipse pointBGLight, Ellipse pointBGDark, double areaScale, double pointScale, double offsetX,
            double offsetY, Thickness margin)
        {
            // With areaScale 1 and zero offsets, basisX reduces to margin.Left. That is what lets
            // DrawCenterCOPPoint convert a pixel x back into this normalized form.
            var horizontalMargin = margin.Left + margin.Right;
            var verticalMargin = margin.Top + margin.Bottom;
            var width = (grid.ActualWidth - horizontalMargin) * areaScale;
            var height = (grid.ActualHeight - verticalMargin) * areaScale;
            var basisX = (grid.ActualWidth - horizontalMargin - width) / 2 + offsetX + margin.Left;
            var basisY = (grid.ActualHeight - verticalMargin - height) / 2 + offsetY + margin.Top;

            // Example: copValue 17280 and pointScale 1.5 give 17280 / 172800 * 800 * 1.5 = 120 px.
            var scaledPointSize = copValue / 172800.0 * 800 * pointScale;
            pointBGLight.Width = scaledPointSize;
            pointBGLight.Height = scaledPointSize;
            pointBGDark.Width = scaledPointSize;
            pointBGDark.Height = scaledPointSize;
            var left = basisX + width * cop.X;
            var top = basisY + height * cop.Y;
            // NaN coordinates fall back to 0 so the margins below get finite values.
            if (double.IsNaN(left))
            {
                left = 0.0;
            }

            if (double.IsNaN(top))
            {
                top = 0.0;
            }

            // The foreground dot keeps its own size from XAML. Only the backgrounds are resized.
            point.Margin = new Thickness(left - point.Width / 2, top - point.Height / 2, 0, 0);
            pointBGLight.Margin = new Thickness(left - scaledPointSize / 2, top - scaledPointSize / 2, 0,
                                                0);
            pointBGDark.Margin = new Thickness(left - scaledPointSize / 2, top - scaledPointSize / 2, 0,
                                               0);

            // A dot on an axis edge (X or Y equal to 0), or with no pressure, is collapsed instead
            // of drawn.
            if (copValue > 0 && cop.X > 0 && cop.Y > 0)
            {
                point.Visibility = Visibility.Visible;
                pointBGLight.Visibility = Visibility.Visible;
                pointBGDark.Visibility = Visibility.Visible;
            }
            else
            {
                point.Visibility = Visibility.Collapsed;
                pointBGLight.Visibility = Visibility.Collapsed;
                pointBGDark.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Draws the combined COP dot between the feet. Its x is a blend, weighted by the
        /// left/right pressure balance, between the two feet's COP x positions and the two heatmap
        /// centers. Its size uses total pressure enlarged by the imbalance.
        /// </summary>
        private void DrawCenterCOPPoint()
        {
            if (!(DataContext is TestDetailViewModel viewModel) || viewModel.LineChart == null)
            {
                return;
            }

            if (!viewModel.IsCenterCOPVisible)
            {
                return;
            }

            // All values come from the current cursor time, which OnUpdateGui has already set.
            var leftCOP = viewModel.LineChart.GetCurrentCenterOfPressure(Analyzer.SoleSelection.Left);
            var leftPressure = viewModel.LineChart.GetCurrentPressureAggregated(Analyzer.SoleSelection.Left);
            var rightCOP = viewModel.LineChart.GetCurrentCenterOfPressure(Analyzer.SoleSelection.Right);
            var rightPressure =
            viewModel.LineChart.GetCurrentPressureAggregated(Analyzer.SoleSelection.Right);
            var centerCOP = viewModel.LineChart.GetCurrentCenterOfPressure(Analyzer.SoleSelection.Both);

            // drawing a linear measure of dare for the difference between sum of left and right sole's pressure
            var maxPressure = leftPressure + rightPressure;

            // Stays 1 when no pressure is loaded.
            var sizeScale = 1.0;
            if (maxPressure > 0.0)
            {
                // Ranges from 1 when both sides are equal to 1.875 when all pressure is on one
                // side. Example: left 300 and right 100 give 1 + (0.75 - 0.5) * 1.75 = 1.4375.
                sizeScale = 1 + (Math.Max(leftPressure, rightPressure) / maxPressure - 0.5) * 1.75;
            }

            // With the example above, total pressure 400 becomes 575, which DrawCOPPoint turns
            // into the dot size.
            maxPressure *= sizeScale;

            // Never set to true in this method, so the dot uses the full area and no vertical
            // offset.
            var performLocationRecalculation = false;

            // The left margin comes from the left grid and the right margin from the right grid.
            // The vertical margin compares the center grid's height with the right heatmap's
            // height.
            var chartWithAndHeatmapMarginHorizontal = (mLeftCenterOfPressure.ActualWidth - mLeftHeatmap.ActualWidth) / 2;
            var chartWithAndHeatmapMarginHorizontal2 = (mRightCenterOfPressure.ActualWidth - mRightHeatmap.ActualWidth) / 2;
            var chartWithAndHeatmapMarginVertical = (mCenterOfPressure.ActualHeight - mRightHeatmap.ActualHeight) / 2;
            Thickness margin = new Thickness(chartWithAndHeatmapMarginHorizontal, chartWithAndHeatmapMarginVertical, chartWithAndHeatmapMarginHorizontal2, chartWithAndHeatmapMarginVertical);

            // Share of pressure on the right foot. Zero total pressure gives NaN, which skips the
            // x override below.
            var leftRightXWeight = rightPressure / (rightPressure + leftPressure);

            var heatmapRightWidth = mRightCenterOfPressure.ActualWidth - chartWithAndHeatmapMarginHorizontal2 * 2;
            var heatmapLeftWidth = mLeftCenterOfPressure.ActualWidth - chartWithAndHeatmapMarginHorizontal * 2;

            // Treats the right foot grid as aligned with the right edge of the center grid, and
            // the left foot grid with its left edge, to express both heatmaps in center-grid
            // pixels.
            var heatmapPointOffsetX = mCenterOfPressure.ActualWidth - mRightCenterOfPressure.ActualWidth +
                                      chartWithAndHeatmapMarginHorizontal2;
            var heatmapLeftStart = chartWithAndHeatmapMarginHorizontal;
            var heatmapRightX =
            heatmapPointOffsetX + heatmapRightWidth * rightCOP.X;
            var heatmapLeftX =
            heatmapLeftStart + heatmapLeftWidth * leftCOP.X;
            // Moves from the left foot's COP toward the right foot's COP by the right pressure
            // share.
            var leftRightIntermX =
            heatmapLeftX + (heatmapRightX - heatmapLeftX) * leftRightXWeight;

            var centerXRight = heatmapPointOffsetX + heatmapRightWidth * 0.5;
            var centerXLeft = heatmapLeftStart + heatmapLeftWidth * 0.5;
            // The same pressure-share interpolation applied to the two heatmap centers.
            var centerXBoth = centerXLeft + (centerXRight - centerXLeft) * leftRightXWeight;

            // 0 when both sides are balanced, 1 when only one foot is loaded.
            var centerXWeight = Math.Abs((leftRightXWeight - 0.5) * 2);

            // Balanced load puts the dot between the heatmap centers; one-sided load puts it on
            // that foot's COP. Example: share 0.75 gives weight 0.5, halfway between the two
            // results.
            var interpolatedCenterX = leftRightIntermX * centerXWeight + centerXBoth * (1.0 - centerXWeight);

            // interpolate between center of heatmaps and calculated center of heatmaps
            if (!double.IsNaN(interpolatedCenterX))
            {
                var margins = margin.Left + margin.Right;
                var heatmapCenterWidth = mCenterOfPressure.ActualWidth - margins;
                var specialMargins = margin.Left;
                // Turns the pixel x back into the normalized form that DrawCOPPoint expects. With
                // areaScale 1, DrawCOPPoint maps it back to exactly interpolatedCenterX. The y
                // value from the chart is kept.
                centerCOP.X = (interpolatedCenterX - specialMargins) / heatmapCenterWidth;
            }

            // Pressure is passed as the size value and 1.5 as the dot scale, the same scale the
            // foot dots use.
            DrawCOPPoint(centerCOP, maxPressure, mCenterOfPressure, mCenterEllipse, mCenterEllipseBG,
                         mCenterEllipseBGDark, performLocationRecalculation ? 0.4 : 1, 1.5, 0.0,
                         performLocationRecalculation ? mCenterOfPressure.ActualHeight * 0.07 : 0, margin);
        }

        /// <summary>
        /// Draws the right foot's current COP dot over its heatmap. The margin lines the normalized
        /// position up with the heatmap image.
        /// </summary>
        private void DrawRightCOPPoint()
        {
            if (!(DataContext is TestDetailViewModel viewModel) || viewModel.LineChart == null)
            {
                return;
            }

            if (!viewModel.IsRightCOPVisible)
            {
                return;
            }

            var cop = viewModel.LineChart.GetCurrentCenterOfPressure(Analyzer.SoleSelection.Right);
            var pressure = viewModel.LineChart.GetCurrentPressureAggregated(Analyzer.SoleSelection.Right);
            var horizontalMargin = (mRightCenterOfPressure.ActualWidth - mRightHeatmap.ActualWidth) / 2;
            var verticalMargin = (mRightCenterOfPressure.ActualHeight - mRightHeatmap.ActualHeight) / 2;
            Thickness margin = new Thickness(horizontalMargin, verticalMargin, horizontalMargin, verticalMargin);
            DrawCOPPoint(cop, pressure, mRightCenterOfPressure, mRightEllipse, mRightEllipseBG,
                         mRightEllipseBGDark, 1, 1.5, 0.0, 0.0, margin);
        }

        /// <summary>
        /// Left-foot counterpart of DrawRightCOPPoint.
        /// </summary>
        private void DrawLeftCOPPoint()
        {
            if (!(DataContext is TestDetailViewModel viewModel) || viewModel.LineChart == null)
            {
                return;
            }

            if (!viewModel.IsLeftCOPVisible)
            {
                return;
            }

            var cop = viewModel.LineChart.GetCurrentCenterOfPressure(Analyzer.SoleSelection.Left);
            var pressure = viewModel.LineChart.GetCurrentPressureAggregated(Analyzer.SoleSelection.Left);
            var horizontalMargin = (mLeftCenterOfPressure.ActualWidth - mLeftHeatmap.ActualWidth) / 2;
            var verticalMargin = (mLeftCenterOfPressure.ActualHeight - mLeftHeatmap.ActualHeight) / 2;
            Thickness margin = new Thickness(horizontalMargin, verticalMargin, horizontalMargin, verticalMargin);
            DrawCOPPoint(cop, pressure, mLeftCenterOfPressure, mLeftEllipse, mLeftEllipseBG,
                         mLeftEllipseBGDark, 1, 1.5, 0.0, 0.0, margin);
        }

        /// <summary>
        /// Runs the view model's data update as the last step of each redraw, after the chart
        /// cursor has been set.
        /// </summary>
        private void DrawBalanceData()
        {
            if (!(DataContext is TestDetailViewModel viewModel) || viewModel.LineChart == null)
            {
                return;
            }

            // The command is executed without checking CanExecute.
            viewModel.UpdateDataCommand.Execute(null);
        }

        /*
        ///
        /// OTHER EVENT HANDLERS
        ///
        */

        #region events

        private void OnHeatmapSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Every drawing method reads grid and heatmap ActualWidth and ActualHeight, so a
            // resize needs a full redraw.
            OnUpdateGui(sender, e);
        }

        /// <summary>
        /// is called if the layout of the line chart has changed; keeps the markers in place.
        /// </summary>
        private void OnLineChartLayoutUpdated(object sender, EventArgs e)
        {
            // update markers
            UpdateMarker(ref mMarkerLeft, LeftMarker);
            // Marker pixel positions come from the chart's current geometry, so they are
            // recomputed after each layout pass. A marker is created here only if it does not
            // exist yet.
            UpdateMarker(ref mMarkerRight, RightMarker);
        }

        /// <summary>
        /// Chooses which marker to drag. A click near the markers' height inside the chart picks a
        /// marker by where it falls relative to the cursor and the markers. A direct knob hit
        /// overrides that choice, and the closer knob wins if both are hit.
        /// </summary>
        private void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            var moved = MarkerType.None;
            // Measured in mBackground, the same space as the knob centers stored by UpdateMarker.
            Point mousePosition = e.GetPosition(mBackground);

            // prepare
            Point? mLeft = mMarkerLeft?.mKnobCenter == null ? (Point?)null : mMarkerLeft?.mKnobCenter.Value;
            // Copies of the knob centers. Either one is null when its marker is missing or hidden.
            Point? mRight = mMarkerRight?.mKnobCenter == null ? (Point?)null : mMarkerRight?.mKnobCenter.Value;

            // clicked in the center?
            if (mLeft != null && mRight != null)
            {
                // Only the left knob's y is tested. Both knobs share the same top line y.
                bool yHit = Math.Abs(mLeft.Value.Y - mousePosition.Y) <= MARKER_KNOB_HIT_RADIUS;
                if (yHit)
                {
                    var transform =
                    mLineChart.TransformToAncestor(
                                                   mBackground); // translate to relative position, not screen

                    // left and right bound the plotted x span in mBackground coordinates. mid is
                    // the chart's current time cursor.
                    var left = transform.Transform(new Point(0, 0)).X +
                               mLineChart.mBorderTopRight.Margin.Left;
                    var mid = left + mLineChart.mCursor.Margin.Left;
                    var right = transform.Transform(new Point(mLineChart.ActualWidth,
                                                              mLineChart.ActualHeight)).X -
                                mLineChart.mBorderTopRight.Margin.Right -
                                mLineChart.Margin.Right;

                    // mouse inside chart
                    if (mousePosition.X >= left && mousePosition.X <= right)
                    {
                        // Left of the cursor, a click at or past the right marker drags the right
                        // marker; any other click there drags the left marker.
                        if (mousePosition.X <= mid)
                        {
                            if (mousePosition.X >= mRight.Value.X)
                            {
                                moved = MarkerType.Right;
                            }
                            else
                            {
                                moved = MarkerType.Left;
                            }
                        }
                        else if (mousePosition.X <= mLeft.Value.X)
                        {
                            moved = MarkerType.Left;
                        }
                        else
                        {
                            moved = MarkerType.Right;
                        }
                    }
                }
            }

            // Evaluated after the region test, so a knob hit always takes precedence.
            bool leftIsHit = IsMarkerKnobHit(mMarkerLeft?.mKnobCenter, mousePosition, out var distanceLeft);
            bool rightIsHit = IsMarkerKnobHit(mMarkerRight?.mKnobCenter, mousePosition,
                                              out var distanceRight);

            // what to do if one knob is hit?
            if (leftIsHit && rightIsHit)
            {
                // Distances are squared, which keeps the comparison order. A tie goes to the left
                // marker.
                if (distanceLeft <= distanceRight)
                {
                    moved = MarkerType.Left;
                }
                else
                {
                    moved = MarkerType.Right;
                }
            }
            else if (leftIsHit)
            {
                moved = MarkerType.Left;
            }
            else if (rightIsHit)
            {
                moved = MarkerType.Right;
            }

            // Without a chosen marker, the event is left unhandled for other handlers.
            if (moved != MarkerType.None)
            {
                // Continue mouse tracking
                e.Handled = true;

                // The marker jumps to the click position right away, before any mouse move.
                mMovingMarker = moved;
                MoveMarkerByMouse(e);

                // Continue tracking mouse outside bounds of this window
                if (mViewBackground.CaptureMouse())
                {
                    // Move tracking is attached only while capture is held. onMouseUp detaches it
                    // and releases capture.
                    mViewBackground.MouseMove += onMouseMove;
                }
                else
                {
                    // Without capture there will be no move events, so dragging is cancelled.
                    mMovingMarker = MarkerType.None; // sanity revert
                }
            }
        }

        /// <summary>
        /// Converts the mouse x into a chart fraction in [0, 1], keeps it at least
        /// MARKER_MIN_DISTANCE away from the other visible marker, and reports it through
        /// MarkerMoved.
        /// </summary>
        private void MoveMarkerByMouse(MouseEventArgs e)
        {
            if (mMovingMarker == MarkerType.None)
            {
                return;
            }

            // Measured in mLineChart's own space, so only the inner border's margins need to be
            // removed.
            double x = e.GetPosition(mLineChart).X;

            var left = mLineChart.mBorderTopRight.Margin.Left;
            var right = mLineChart.mBorderTopRight.Margin.Right;

            x -= left;
            // Example: width 600, left 40, right 20, mouse at 310 gives (310 - 40) / 540 = 0.5.
            x /= mLineChart.ActualWidth - (left + right);

            // Clamped so that dragging beyond the chart pins the marker to an edge.
            if (x < 0)
            {
                x = 0;
            }

            if (x > 1.0)
            {
                x = 1.0;
            }

            // apply mutual exclusivity
            if (mMovingMarker == MarkerType.Left)
            {
                // A negative RightMarker means hidden, so the left marker is then limited only by
                // the chart.
                if (RightMarker >= 0)
                {
                    // Example: with RightMarker 0.6, the left marker stops at 0.595.
                    double pos = RightMarker - MARKER_MIN_DISTANCE;
                    if (x > pos)
                    {
                        x = pos;
                    }
                }
            }
            else if (mMovingMarker == MarkerType.Right && LeftMarker >= 0)
            {
                // This applies after the [0, 1] clamp, so it alone decides the lower bound of the
                // right marker.
                double pos = LeftMarker + MARKER_MIN_DISTANCE;
                if (x < pos)
                {
                    x = pos;
                }
            }

            // call event trigger
            MarkerMoved?.Invoke(this, new MarkerMovedEventArgs(mMovingMarker, x));
        }

        private void onMouseMove(object sender, MouseEventArgs e)
        {
            // Called only while mouse capture is active.
            MoveMarkerByMouse(e);
        }

        private void onMouseUp(object sender, MouseButtonEventArgs args)
        {
            // Only a drag in progress subscribed onMouseMove and took capture.
            if (mMovingMarker != MarkerType.None)
            {
                mViewBackground.MouseMove -= onMouseMove;
                mViewBackground.ReleaseMouseCapture();
            }
        }

        private void onOffsetValueChanged(object sender, ValueChangedEventArgs args)
        {
            // The slider change is ignored without a TestDetailViewModel.
            if (!(DataContext is TestDetailViewModel viewModel))
            {
                return;
            }

            // The slider value is negated back into the view model's offset sign;
            // onManualOffsetChanged does the reverse.
            viewModel.OffsetChangedCommand.Execute(-args.NewValue);
        }

        #endregion

        /// <summary>
        /// React to WMP 10.0 not being present
        /// </summary>
        private void onMediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // Only this specific inner HResult raises Wmp10NotAvailable. Other media failures are
            // ignored here.
            if (e.ErrorException.InnerException != null &&
                e.ErrorException.InnerException.HResult == -2003303161)
            {
                Wmp10NotAvailable?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Create a Bitmap from the current state of the line graph
        /// </summary>
        public System.Drawing.Bitmap BitmapFromLineGraph()
        {
            // The vertical time indicator is hidden during the export and shown again at the end.
            if (DataContext is TestDetailViewModel viewModel && viewModel.LineChart != null)
            {
                viewModel.LineChart.IsVerticalIndicatorVisible = false;
            }

            // The grid's size limits are saved so they can be restored after the temporary 850 by
            // 150 export size.
            var oldWidth = mLineChartGrid.Width;
            var oldHeight = mLineChartGrid.Height;
            var oldMaxWidth = mLineChartGrid.MaxWidth;
            var oldMaxHeight = mLineChartGrid.MaxHeight;

            // temporarily reset size
            mLineChartGrid.Width = 850.0;
            // Layout, chart update and layout run again in this order so the chart is drawn at the
            // new size before it is captured.
            mLineChartGrid.Height = 150.0;
            mLineChartGrid.MaxWidth = 850.0;
            mLineChartGrid.MaxHeight = 150.0;
            mLineChart.UpdateLayout();                 // pre-render with new size
            mLineChart.mChart.Update(false, true);     // update anything deprecated by resize
            mLineChart.UpdateLayout();                 // re-draw from new state

            // temporarily set theme for line chart to black & white
            var penSeparatorLine = new Media.Pen(new Media.SolidColorBrush(Media.Color.FromRgb(196, 224, 227)), 1.0);
            // The export pens and brushes are frozen, so they are immutable while the drawing is
            // built.
            penSeparatorLine.Freeze();
            var backgroundChart = new Media.SolidColorBrush(Media.Color.FromRgb(255, 255, 255));
            backgroundChart.Freeze();
            // Only the RGB of the stCyan resource is used, at full alpha.
            var brushCursor = Application.Current.TryFindResource("stCyan") as Media.SolidColorBrush;
            var penCursor = new Media.Pen(new Media.SolidColorBrush(
                                                                    Media.Color.FromScRgb(1, brushCursor.Color.ScR,
                                                                                          brushCursor.Color.ScG,
                                                                                          brushCursor.Color.ScB)),
                                          1.0);
            penCursor.Freeze();
            var colorMarkerBackground = new Media.SolidColorBrush(
                                                                  Media.Color.FromScRgb(0.7f, 1.0f, 1.0f, 1.0f));
            colorMarkerBackground.Freeze();

            // get data first
            var minTime = 0.0;
            // Both stay 0 without a chart. The x separators below divide by their difference.
            var maxTime = 0.0;
            if (DataContext is TestDetailViewModel viewModeldep && viewModeldep.LineChart != null)
            {
                // The first and last timestamps set the time span that maps separators to x.
                var values = viewModeldep.LineChart.GetFirstAndLastTimestamp(out var sumSidesCalc);
                minTime = values.Value.Item1;
                maxTime = values.Value.Item2;
            }

            // The export is laid out in the grid's content bounds, in device-independent units.
            var relativeBounds = Media.VisualTreeHelper.GetDescendantBounds(mLineChartGrid);

            // render to drawing
            var boundingRect = new Rect(new Point(), relativeBounds.Size);

            // Per-edge factors applied to the chart's inner border margins. z depends on the
            // measured width and equals 1 at a width of 807.2334765625.
            var x = 0.96;
            var y = 0.7;
            var z = 1.0 - (807.2334765625 - relativeBounds.Width) / 5.2456249999999045 * 0.05;
            var w = 0.77;

            var internalMargin = mLineChart.mBorderTopRight.Margin;

            // (thickness)
            var margins = new Thickness(internalMargin.Left * x,
                                        internalMargin.Top * y,
                                        internalMargin.Right * z + mLineChart.Margin.Right,
                                        internalMargin.Bottom * w);

            // The bitmap is 5100 px wide and keeps the chart's aspect ratio. Example: bounds of
            // 850 by 150 give a height of 900.
            var size = 5100.0;
            var ratio = relativeBounds.Height / relativeBounds.Width;
            var width = size;
            var height = Math.Round(width * ratio);
            // With those example bounds both DPI values are 96 / 850 * 5100 = 96 / 150 * 900 =
            // 576, so one device-independent unit of the drawing covers 6 pixels.
            var dpiX = DPI_SCALING_FACTOR / relativeBounds.Width * width;
            var dpiY = DPI_SCALING_FACTOR / relativeBounds.Height * height;

            // Pbgra32 is the pixel format RenderTargetBitmap accepts.
            var bitmap = new Media.Imaging.RenderTargetBitmap((int)width, (int)height, dpiX, dpiY,
                                                              Media.PixelFormats.Pbgra32);

            var drawingGroup = new Media.DrawingGroup();
            using (var dc = drawingGroup.Open())
            {
                // A BitmapSource's Width and Height are in device-independent units (pixels * 96 /
                // DPI), so this background covers exactly the bounds rectangle.
                dc.DrawRectangle(backgroundChart, null, new Rect(0.0, 0.0, bitmap.Width, bitmap.Height));

                // draw axis lines
                mLineChart.mChart.Model.AxisX.ForEach(a =>
                {
                    // Separators are drawn before the chart visual, so they sit beneath it.
                    a.CurrentSeparators.ToList().ForEach(s =>
                    {
                        // Maps a time value linearly across the plotted width. Example: a span of
                        // 0 to 10000, a separator at 2500 and a plotted width of 800 place it at
                        // margins.Left + 200.
                        var posX = margins.Left +
                                   (s.Value - minTime) / (maxTime - minTime) *
                                   (boundingRect.Width - margins.Left - margins.Right);
                        dc.DrawLine(penSeparatorLine, new Point(posX, margins.Top),
                                    new Point(posX, boundingRect.Height - margins.Bottom));
                    });
                });

                mLineChart.mChart.Model.AxisY.ForEach(a =>
                {
                    a.CurrentSeparators.ToList().ForEach(s =>
                    {
                        // The y axis is mapped on a fixed 0 to 100 scale.
                        var posY = margins.Top +
                                   (s.Value - 0) / 100 *
                                   (boundingRect.Height - margins.Top - margins.Bottom);
                        dc.DrawLine(penSeparatorLine, new Point(margins.Left, posY),
                                    new Point(boundingRect.Width - margins.Right, posY));
                    });
                });

                // draw line chart
                var v = new Media.VisualBrush(mLineChart);
                // The chart itself is painted as a VisualBrush over the whole bounds.
                dc.DrawRectangle(v, null, boundingRect);

                // custom elements

                // draw marker light overlay
                if (LeftMarker > 0)
                {
                    // The left overlay runs from the plotted left edge to the marker. It is drawn
                    // only for LeftMarker above 0, so a marker at 0 or a hidden one adds nothing.
                    double posX = margins.Left + LeftMarker * (boundingRect.Width - margins.Left - margins.Right);
                    dc.DrawRectangle(colorMarkerBackground, null,
                                     new Rect(new Point(margins.Left - 1, margins.Top - 1),
                                              new Point(posX, boundingRect.Height - margins.Bottom + 1)));

                    // bracket
                    dc.DrawLine(penCursor, new Point(posX, margins.Top),
                                new Point(posX, boundingRect.Height - margins.Bottom));
                }

                // The right overlay is drawn only for positions from 0 up to but not including 1.
                if (RightMarker >= 0 && RightMarker < 1.0)
                {
                    double posX = margins.Left +
                                  RightMarker * (boundingRect.Width - margins.Left - margins.Right);
                    // The rectangle reaches 1 unit past the plotted edges so the light overlay
                    // also covers the chart's border lines.
                    dc.DrawRectangle(colorMarkerBackground, null,
                                     new Rect(new Point(posX, margins.Top - 1),
                                              new Point(boundingRect.Width - margins.Right + 1,
                                                        boundingRect.Height - margins.Bottom + 1)));

                    // bracket
                    dc.DrawLine(penCursor, new Point(posX, margins.Top),
                                new Point(posX, boundingRect.Height - margins.Bottom));
                }
            }

            // The drawing is wrapped in an Image and arranged at bitmap size so RenderTargetBitmap
            // can render it.
            var drawingImage = new Media.DrawingImage(drawingGroup);
            var img = new Image { Source = drawingImage };
            img.Arrange(new Rect(0, 0, bitmap.Width, bitmap.Height));
            bitmap.Render(img);

            // The rendered WPF bitmap becomes the System.Drawing bitmap that is returned.
            var bitmap_HIDPI = BitmapHelper.ToBitmap(bitmap);

            // restore changes
            mLineChartGrid.Width = oldWidth;
            // The original sizes are restored, then layout and chart update run again so the
            // on-screen view redraws at its normal size.
            mLineChartGrid.Height = oldHeight;
            mLineChartGrid.MaxWidth = oldMaxWidth;
            mLineChartGrid.MaxHeight = oldMaxHeight;

            if (DataContext is TestDetailViewModel viewModelre && viewModelre.LineChart != null)
            {
                // Shows the vertical indicator hidden at the start of the export again.
                viewModelre.LineChart.IsVerticalIndicatorVisible = true;
            }

            // The chart's redraw is forced after the size changes.
            mLineChart.InvalidateRendered();
            mLineChartGrid.InvalidateMeasure();
            mLineChartGrid.UpdateLayout();
            mLineChart.mChart.Update(false, true); // update anything deprecated by resize
            return bitmap_HIDPI;
        }

        /// <summary>
        /// Export heat map data to PDF
        /// </summary>
        public PdfBitmaps GetPdfBitmaps()
        {
            // A direct cast: a DataContext of another type throws here.
            var viewModel = (TestDetailViewModel)DataContext;

            // White backgrounds apply only while the bitmaps are captured, and are set to
            // Transparent again right after.
            mSoleData.Background = Media.Brushes.White;
            mGaitCycleData.Background = Media.Brushes.White;

            // render line graph to bitmap
            var lineGraph = BitmapFromLineGraph();

            // Renders the sole data panel using the class's fixed scaling values.
            var soleData = BitmapHelper
                           .BitmapFromFrameWorkElement(mSoleData, 1500.0, SCALING_FACTOR,
                                                       DPI_SCALING_FACTOR); // sole data

            mSoleData.Background = Media.Brushes.Transparent;
            mGaitCycleData.Background = Media.Brushes.Transparent;


            // display average heat map (only)

            // select marker segment range in percent [0.0 - 1.0]
            var left = 0.0;
            // The full range 0 to 1 is used unless both markers are set; -1 marks an unset marker.
            var right = 1.0;
            if (viewModel.LeftMarker != -1 && viewModel.RightMarker != -1)
            {
                left = viewModel.LeftMarker;
                right = viewModel.RightMarker;
            }

            // The averaged heatmap covers only the marker range chosen above.
            var heatmapSole = viewModel.LineChart.GetAvgPressureHeatmap(left, right);
            var heatmapLegend = viewModel.LineChart.GetHeatmapLegend;
            // A 1 by 1 transparent bitmap stands in for any missing image, so PdfBitmaps never
            // receives null.
            var defaultValue = new System.Drawing.Bitmap(1, 1);
            defaultValue.SetPixel(0, 0, System.Drawing.Color.Transparent);

            if (lineGraph == null)
            {
                lineGraph = defaultValue;
            }

            return new PdfBitmaps(lineGraph, soleData ?? defaultValue, heatmapSole ?? defaultValue, heatmapLegend ?? defaultValue);
        }

        /// <summary>
        /// Rejects typed text that contains anything other than digits and the invariant decimal
        /// separator.
        /// </summary>
        private void Distance_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!CheckDecimalInput(e.Text))
            {
                e.Handled = true;
            }
        }

        private void Distance_OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Only string pastes are checked. Any other paste format is cancelled.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));
                if (!CheckDecimalInput(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Each character is checked on its own, so the count and position of separators are not
        /// checked, and an empty string passes.
        /// </summary>
        private bool CheckDecimalInput(string input)
        {
            // The invariant culture's separator, '.', is accepted whatever the user's locale.
            var decimalSeparator = NumberFormatInfo.InvariantInfo.NumberDecimalSeparator[0];
            return input.All(c =>
            {
                if (c >= '0' && c <= '9')
                {
                    return true;
                }

                if (c == decimalSeparator)
                {
                    return true;
                }

                return false;
            });
        }

        private void onPreviewKeyDownDistanceField(object sender, KeyEventArgs e)
        {
            // Return is marked handled so the text box does not process it, and it saves the test
            // when the view model allows.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                if (!(DataContext is TestDetailViewModel viewModel))
                {
                    return;
                }

                if (viewModel.CanSave)
                {
                    viewModel.SaveTestCommand.Execute(null);
                }
            }
        }

        private void mGaitCycleData_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only width changes are passed on; height changes are ignored.
            if (e.WidthChanged)
            {
                if (!(DataContext is TestDetailViewModel viewModel))
                {
                    return;
                }

                // The view model receives the panel's new width as its maximum gait cycle info
                // width.
                viewModel.MaxGaitCycleInfoWidth = e.NewSize.Width;
            }
        }

        /// <summary>
        /// Registered with no explicit default, so the default is false. The callback writes each
        /// change back into the view model's SideMenuStates, and does nothing while no
        /// TestDetailViewModel is set.
        /// </summary>
        public static readonly DependencyProperty IsMenuExpandedProperty = DependencyProperty.Register(
         "IsMenuExpanded", typeof(bool), typeof(TestDetailView),
         new FrameworkPropertyMetadata((sender, args) =>
         {
             if ((sender as TestDetailView)?.DataContext is TestDetailViewModel viewModel == false)
             {
                 return;
             }

             viewModel.SideMenuStates.IsMenuExpanded = (bool)args.NewValue;
         }));

        /// <summary>
        /// Default 0. OnClockChanged animates this property, and its callback updates the CLR value
        /// and redraws.
        /// </summary>
        public static readonly DependencyProperty SoleDataTimestampProperty =
        DependencyProperty.Register("SoleDataTimestamp", typeof(double), typeof(TestDetailView),
                                    new UIPropertyMetadata(0.0, SoleDataTimestampChanged));

        /// <summary>
        /// Both marker defaults are -1, the same as the backing fields, so markers start hidden and
        /// unset.
        /// </summary>
        public static readonly DependencyProperty LeftMarkerProperty =
        DependencyProperty.Register("LeftMarker", typeof(double), typeof(TestDetailView),
                                    new UIPropertyMetadata(-1.0, leftMarkerChanged));

        public static readonly DependencyProperty RightMarkerProperty =
        DependencyProperty.Register("RightMarker", typeof(double), typeof(TestDetailView),
                                    new UIPropertyMetadata(-1.0, rightMarkerChanged));
    }
}
