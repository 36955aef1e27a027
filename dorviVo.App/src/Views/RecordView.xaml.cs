/*
 * Code-behind that places three center-of-pressure markers (left, right and combined) over heatmap
 * images, redrawing them when the RecordViewModel raises its update events or the heatmap resizes.
 * The constructor moves the event subscriptions from the old view model to the new one whenever
 * DataContext changes. Each handler runs on the UI thread through Dispatcher.Invoke, measures the
 * padding between its grid and heatmap, and passes it to DrawCOP. DrawCOP turns normalized
 * coordinates into pixel margins and sizes the halos from calibrated pressure. The combined marker
 * blends both feet's positions, weighted by pressure share.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using dorviVo.App.ViewModels;
using dorviVo.Base;

namespace dorviVo.App.Views
{
    /// <summary>
    /// Interaction logic for RecordView.xaml
    /// </summary>
    public partial class RecordView : UserControl
    {
        public RecordView()
        {
            InitializeComponent();

            // Detaching from the previous view model before attaching to the new one leaves only
            // the current model driving the markers; without it, a replaced model would keep
            // calling these handlers.
            DataContextChanged += (sender, args) =>
            {
                if (args.OldValue is RecordViewModel oldViewModel)
                {
                    oldViewModel.UpdateCenterCOP -= OnUpdateCenterCOP;
                    oldViewModel.UpdateRightCOP -= OnUpdateRightCOP;
                    oldViewModel.UpdateLeftCOP -= OnUpdateLeftCOP;
                }

                if (!(args.NewValue is RecordViewModel viewModel))
                {
                    return;
                }

                viewModel.UpdateCenterCOP += OnUpdateCenterCOP;
                viewModel.UpdateRightCOP += OnUpdateRightCOP;
                viewModel.UpdateLeftCOP += OnUpdateLeftCOP;
            };
        }

        /// <summary>
        /// Marker margins are absolute pixels derived from ActualWidth and ActualHeight, so every
        /// resize has to recompute all three.
        /// </summary>
        private void OnHeatmapSizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnUpdateCenterCOP(this ,new EventArgs());
            OnUpdateRightCOP(this, new EventArgs());
            OnUpdateLeftCOP(this, new EventArgs());
        }

        private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (mCommentTextBox.IsFocused)
            {
                mCommentTextBox.BringIntoView();
            }
        }

        /// <summary>
        /// Maps cop.X and cop.Y, expected in 0..1, into the area left after removing the margin,
        /// scaled by areaScale, centered and shifted by the offsets. Example: ActualWidth 300,
        /// margins 50 and 50, areaScale 1 gives copW 200 and copX 50, so cop.X 0.25 centers the
        /// point at 100.
        /// </summary>
        private static void DrawCOP(Models.COPModel cop, Grid grid, System.Windows.Shapes.Ellipse point, System.Windows.Shapes.Ellipse pointBGLight, System.Windows.Shapes.Ellipse pointBGDark, double areaScale, double pointScale, double offsetX, double offsetY, Thickness margin)
        {
            var marginTL = margin.Left + margin.Right;
            var marginTB = margin.Top + margin.Bottom;
            var copW = (grid.ActualWidth - marginTL) * areaScale;
            var copH = (grid.ActualHeight - marginTB) * areaScale;
            var copX = (grid.ActualWidth - marginTL - copW) / 2 + offsetX + margin.Left;
            var copY = (grid.ActualHeight - marginTB - copH) / 2 + offsetY + margin.Top;

            // Halo diameter grows linearly with calibrated pressure; e.g. 86400 with pointScale
            // 1.5 gives 86400 / 172800 * 800 * 1.5 = 600.
            var customScale = cop.CalibratedPressureValue / 172800 * 800 * pointScale;

            pointBGLight.Width = customScale;
            pointBGLight.Height = customScale;

            pointBGDark.Width = customScale;
            pointBGDark.Height = customScale;

            // Margins set the top-left corner, so half of each ellipse's size is subtracted to
            // center it; the point keeps its own size while only the halos are resized.
            point.Margin = new Thickness(copX + copW * cop.X - point.Width / 2, copY + copH * cop.Y - point.Height / 2, 0, 0);
            pointBGLight.Margin = new Thickness( copX + copW * cop.X - customScale / 2, copY + copH * cop.Y - customScale / 2, 0, 0);
            pointBGDark.Margin = new Thickness( copX + copW * cop.X - customScale / 2, copY + copH * cop.Y - customScale / 2, 0 ,0);

            // Positions are updated first, then the markers are hidden whenever pressure is zero
            // or either coordinate is zero or below.
            if (cop.CalibratedPressureValue > 0 && cop.X > 0 && cop.Y > 0)
            {
                point.Visibility = Visibility.Visible;
                pointBGLight.Visibility = Visibility.Visible;
                pointBGDark.Visibility = Visibility.Visible;
            }
            else
            {
                point.Visibility = Visibility.Hidden;
                pointBGLight.Visibility = Visibility.Hidden;
                pointBGDark.Visibility = Visibility.Hidden;
            }
        }

        private void OnUpdateCenterCOP(object sender, EventArgs args)
        {
            Dispatcher.Invoke(() =>
            {
                if (!(DataContext is RecordViewModel viewModel))
                {
                    return;
                }

                var dynamicCenter = false;

                // Despite their names, these are pixel paddings: half the width difference between
                // each foot's grid and its heatmap. The padding from the left grid becomes the
                // combined grid's left margin, and the padding from the right grid its right
                // margin.
                var rightHeatmapPercentage = mLeftCenterOfPressure.ActualWidth - mLeftHeatmap.ActualWidth;
                rightHeatmapPercentage /= 2;

                var leftHeatmapPercentage = mRightCenterOfPressure.ActualWidth - mRightHeatmap.ActualWidth;
                leftHeatmapPercentage /= 2;

                // Vertical padding comes from the combined grid's height minus the right heatmap's
                // height, and is used for both top and bottom.
                var heatmapPercentageTop = mCenterOfPressure.ActualHeight - mRightHeatmap.ActualHeight;
                heatmapPercentageTop /= 2;

                var margin = new Thickness(rightHeatmapPercentage, heatmapPercentageTop, leftHeatmapPercentage, heatmapPercentageTop);

                // The right foot's share of the total calibrated pressure; for example, 30 right
                // and 10 left gives 0.75.
                var footScale = viewModel.RightCOP.CalibratedPressureValue / (viewModel.RightCOP.CalibratedPressureValue + viewModel.LeftCOP.CalibratedPressureValue);

                var rightScaleX = mRightCenterOfPressure.ActualWidth - leftHeatmapPercentage * 2;
                var leftScaleX = mLeftCenterOfPressure.ActualWidth - rightHeatmapPercentage * 2;

                // Pixel x where the right heatmap starts inside the combined grid, which assumes
                // the right grid sits against the combined grid's right edge; the left heatmap
                // starts at its own padding.
                var rightTotalScaleX = mCenterOfPressure.ActualWidth - mRightCenterOfPressure.ActualWidth + leftHeatmapPercentage;
                var leftTotalScaleX = rightHeatmapPercentage;

                var rightX = rightTotalScaleX + rightScaleX * viewModel.RightCOP.X;
                var leftX = leftTotalScaleX + leftScaleX * viewModel.LeftCOP.X;

                // newX interpolates between the two feet's COP positions by pressure share, and
                // normalX does the same between the two heatmap midpoints.
                var newX = leftX + (rightX - leftX) * footScale;

                var normRightX = rightTotalScaleX + rightScaleX * 0.5;
                var normLeftX = leftTotalScaleX + leftScaleX * 0.5;
                var normalX = normLeftX + (normRightX - normLeftX) * footScale;

                // balanceFac is 0 for an even split and 1 when all pressure is on one foot, so x
                // follows the real foot COPs only as much as the balance is uneven. For footScale
                // 0.75, balanceFac is 0.5 and x is the average of newX and normalX.
                var balanceFac = Math.Abs((footScale - 0.5) * 2);
                var x = newX * balanceFac + normalX * (1 - balanceFac);

                var centerCOP = viewModel.CenterCOP;

                // When x is NaN, the view model's CenterCOP is drawn unchanged.
                if (!double.IsNaN(x))
                {
                    // The area scale of 1.0 matches the areaScale DrawCOP receives here, so
                    // newPosX turns x back into the 0..1 coordinate DrawCOP expects; copX reduces
                    // to margin.Left.
                    var copMarginTL = margin.Left + margin.Right;
                    var copW = (mCenterOfPressure.ActualWidth - copMarginTL) * 1.0f;
                    var copX = (mCenterOfPressure.ActualWidth - copMarginTL - copW) / 2 + margin.Left;

                    var newPosX = (x - copX) / copW;

                    // A new COPModel replaces only X, leaving the view model's CenterCOP
                    // untouched, and carries over CalibratedPressureValue so the halo keeps the
                    // same size.
                    centerCOP = new Models.COPModel(newPosX, viewModel.CenterCOP.Y, viewModel.CenterCOP.PressureValue, viewModel.CenterCOP.CouldBeInAir)
                    {
                        CalibratedPressureValue = viewModel.CenterCOP.CalibratedPressureValue
                    };
                }

                // dynamicCenter is always false, so the area scale is 1 and no vertical offset is
                // applied.
                DrawCOP(centerCOP, mCenterOfPressure, mCenterEllipse, mCenterEllipseBG, mCenterEllipseBGDark, dynamicCenter ? 0.4d : 1d, 1.5, 0 , dynamicCenter ? (mCenterOfPressure.ActualHeight * 0.07) : 0, margin);
            });
        }

        private void OnUpdateRightCOP(object sender, EventArgs args)
        {
            Dispatcher.Invoke(() =>
            {
                if (!(DataContext is RecordViewModel viewModel))
                {
                    return;
                }

                // The heatmap sits centered in its grid, so the same padding is used on both
                // sides.
                var heatmapPercentageLeft = mRightCenterOfPressure.ActualWidth - mRightHeatmap.ActualWidth;
                heatmapPercentageLeft /= 2;

                var heatmapPercentageTop = mRightCenterOfPressure.ActualHeight - mRightHeatmap.ActualHeight;
                heatmapPercentageTop /= 2;

                var margin = new Thickness(heatmapPercentageLeft, heatmapPercentageTop, heatmapPercentageLeft, heatmapPercentageTop);
                DrawCOP(viewModel.RightCOP, mRightCenterOfPressure, mRightEllipse, mRightEllipseBG, mRightEllipseBGDark, 1, 1.5, 0, 0, margin);
            });
        }

        private void OnUpdateLeftCOP(object sender, EventArgs args)
        {
            Dispatcher.Invoke(() =>
            {
                if (!(DataContext is RecordViewModel viewModel))
                {
                    return;
                }

                // Mirrors OnUpdateRightCOP using the left-side elements and LeftCOP.
                var heatmapPercentageLeft = mLeftCenterOfPressure.ActualWidth - mLeftHeatmap.ActualWidth;
                heatmapPercentageLeft /= 2;

                var heatmapPercentageTop = mLeftCenterOfPressure.ActualHeight - mLeftHeatmap.ActualHeight;
                heatmapPercentageTop /= 2;

                var margin = new Thickness(heatmapPercentageLeft, heatmapPercentageTop, heatmapPercentageLeft, heatmapPercentageTop);
                DrawCOP(viewModel.LeftCOP, mLeftCenterOfPressure, mLeftEllipse, mLeftEllipseBG, mLeftEllipseBGDark, 1, 1.5, 0, 0, margin);
            });
        }

        private void mLeftHeatmap_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // The logger is resolved from the MvvmLight SimpleIoc container on each failure; the
            // exception is only logged.
            var logger = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<ILogger>();
            logger.Log(@"Error: Left heatmap image failed: " + e.ErrorException, LogTag.Document);
        }

        private void mRightHeatmap_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            var logger = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<ILogger>();
            logger.Log(@"Error: Right heatmap image failed: " + e.ErrorException, LogTag.Document);
        }
    }
}
