/*
 * Draws two horizontal rows of step segments in the mLeft and mRight grids, laying them out as
 * star-width columns over a 0 to 1 range. Each row alternates gap columns, filled with background
 * labels, and step columns, which hold numbered clickable labels. Clicks are sent to commands on
 * the StepChartViewModel in DataContext. Dependency property callbacks copy values into
 * field-backed properties, whose setters rebuild a row, recolor the selected step, or resize the
 * label area and border. Rows are drawn only while a StepChartViewModel is the DataContext, and
 * any color change on that model rebuilds both rows.
 */
using dorviVo.App.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace dorviVo.App.Views.Controls
{
	/// <summary>
	/// Interaction logic for StepChart.xaml
	/// </summary>
	public partial class StepChart : UserControl
	{
		/// <summary>
		/// The change callback assigns LeftSteps, and that setter is what rebuilds the row; the CLR
		/// property reads its field, not GetValue.
		/// </summary>
		public static readonly DependencyProperty LeftStepsProperty = DependencyProperty.Register(
		nameof(LeftSteps), typeof(IEnumerable<StepInfo>), typeof(StepChart), new PropertyMetadata(isLeftStepsChanged)
		);

		public static readonly DependencyProperty RightStepsProperty = DependencyProperty.Register(
			nameof(RightSteps), typeof(IEnumerable<StepInfo>), typeof(StepChart), new PropertyMetadata(isRightStepsChanged)
		);

		/// <summary>
		/// A single index is used for both rows: step i is highlighted on the left and on the right
		/// together.
		/// </summary>
		public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register(
			nameof(Selected), typeof(int), typeof(StepChart), new PropertyMetadata(isSelectedChanged)
		);

		/// <summary>
		/// Item1 sets the width of mLabels and Item2 sets the right margin of mBorder.
		/// </summary>
		public static readonly DependencyProperty AlignmentProperty = DependencyProperty.Register(
			nameof(Alignment), typeof(Tuple<double, double>), typeof(StepChart), new PropertyMetadata(OnAlignmentChanged)
		);

		private IEnumerable<StepInfo> mLeftSteps;
		/// <summary>
		/// Holds step labels in step order, so index i matches step i; updateSelection depends on
		/// this.
		/// </summary>
		private List<Label> mLeftLabels = new List<Label>();
		public IEnumerable<StepInfo> LeftSteps
		{
			get
			{
				return mLeftSteps;
			}
			set
			{
				// This is a reference comparison, so mutating the same collection in place does
				// not redraw.
				if (value == mLeftSteps)
					return;

				mLeftSteps = value;

				// Without a StepChartViewModel the steps are stored but nothing is drawn.
				StepChartViewModel model = DataContext as StepChartViewModel;
				if (null != model)
				{
					updateRow(mLeft, mLeftLabels, mLeftSteps, onClickLeft, model.LeftColor);
				}
			}
		}

		private static void isLeftStepsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as StepChart).LeftSteps = (IEnumerable<StepInfo>)e.NewValue;
		}

		private IEnumerable<StepInfo> mRightSteps;
		private List<Label> mRightLabels = new List<Label>();
		public IEnumerable<StepInfo> RightSteps
		{
			get
			{
				return mRightSteps;
			}
			set
			{
				if (value == mRightSteps)
					return;

				mRightSteps = value;

				StepChartViewModel model = DataContext as StepChartViewModel;
				if (null != model)
				{
					updateRow(mRight, mRightLabels, mRightSteps, onClickRight, model.RightColor);
				}
			}
		}

		private static void isRightStepsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as StepChart).RightSteps = (IEnumerable<StepInfo>)e.NewValue;
		}

		/// <summary>
		/// The value -1 means no selection, and updateRow resets to it after each rebuild.
		/// </summary>
		private int mSelected = -1;
		public int Selected
		{
			get
			{
				return mSelected;
			}
			set
			{
				if (value == mSelected)
					return;

				mSelected = value;

				updateSelection();
			}
		}

		private static void isSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as StepChart).Selected = (int)e.NewValue;
		}

		/// <summary>
		/// A null Alignment falls back to zero width and zero margin in updateAlignment.
		/// </summary>
		private Tuple<double, double> mAlignment = new Tuple<double, double>(0, 0);
		public Tuple<double, double> Alignment
		{
			get
			{
				return mAlignment;
			}
			set
			{
				if (value == mAlignment)
					return;

				mAlignment = value;

				updateAlignment();
			}
		}

		private static void OnAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as StepChart).Alignment = (Tuple<double, double>)e.NewValue;
		}

		public StepChart()
		{
			InitializeComponent();

			// The PropertyChanged subscription moves from the old model to the new one, so a
			// replaced model no longer triggers redraws; changing DataContext does not rebuild the
			// rows by itself.
			DataContextChanged += (sender, args) =>
			{
				if (args.OldValue is StepChartViewModel old)
				{
					old.PropertyChanged -= onContextPropertyChanged;
				}

				if (args.NewValue is StepChartViewModel @new)
				{
					@new.PropertyChanged += onContextPropertyChanged;
				}
			};
		}

		private void onContextPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Only the color properties trigger a rebuild, and a rebuild clears the selection.
			if (args.PropertyName == nameof(StepChartViewModel.LeftColor) ||
				args.PropertyName == nameof(StepChartViewModel.LeftColorSelected) ||
				args.PropertyName == nameof(StepChartViewModel.RightColor) ||
				args.PropertyName == nameof(StepChartViewModel.RightColorSelected) ||
				args.PropertyName == nameof(StepChartViewModel.BackgroundColor))
			{
				StepChartViewModel model = DataContext as StepChartViewModel;
				if (null != model)
				{
					updateRow(mLeft, mLeftLabels, LeftSteps, onClickLeft, model.LeftColor);
					updateRow(mRight, mRightLabels, RightSteps, onClickRight, model.RightColor);
				}
			}
		}

		private void updateAlignment()
		{
			Thickness margin = new Thickness(0);

			double labelsWidth = 0;

			if (null != Alignment)
			{
				labelsWidth = Alignment.Item1;
				margin.Right = Alignment.Item2;
			}

			mLabels.Width = labelsWidth;
			mBorder.Margin = margin;
		}

		private void updateRow(Grid grid, List<Label> labels, IEnumerable<StepInfo> steps, MouseButtonEventHandler clickHandler, Color background)
		{
			grid.Children.Clear();
			grid.ColumnDefinitions.Clear();
			labels.Clear();

			updateAlignment();

			// Null steps yield a single trailing gap column that spans the whole row.
			steps = steps ?? new List<StepInfo>();

			// For example, steps (0.1–0.3) and (0.5–0.6) produce columns of width 0.1 (gap), 0.2
			// (step), 0.2 (gap), 0.1 (step) and 0.4 (trailing gap), with the steps in columns 1
			// and 3.
			bool first = true;
			double last = 0;

			foreach (StepInfo step in steps)
			{
				if (first)
				{
					// The first gap is measured from 0, not from a previous step.
					grid.ColumnDefinitions.Add(createColumn(step.Start));
					setEmptyLabel(grid);
					first = false;
				}
				else
				{
					// Later gaps run from the previous step's End to this step's Start.
					grid.ColumnDefinitions.Add(createColumn(step.Start - last));
					setEmptyLabel(grid);
				}

				grid.ColumnDefinitions.Add(createColumn(step.End - step.Start));

				last = step.End;
			}

			// The trailing gap fills from the last End up to 1.
			grid.ColumnDefinitions.Add(createColumn(1 - last));
			setEmptyLabel(grid);


			int left = 0;
			foreach (StepInfo step in steps)
			{
				// Content is the one-based step number, and the click handlers subtract 1 to get
				// back the index.
				Label label = new Label()
				{
					HorizontalAlignment = HorizontalAlignment.Stretch,
					VerticalAlignment = VerticalAlignment.Stretch,
					Background = new SolidColorBrush(background),
					Foreground = Brushes.Black,
					FontSize = 14d,
					Content = left + 1,
					HorizontalContentAlignment = HorizontalAlignment.Center,
					VerticalContentAlignment = VerticalAlignment.Center,
				};

				label.MouseLeftButtonDown += clickHandler;

				// Each step sits right after its own gap column, so step k goes in column 2k+1.
				int column = left * 2 + 1;
				Grid.SetColumn(label, column);
				grid.Children.Add(label);

				labels.Add(label);

				left++;
			}

			// If Selected was already -1, the setter returns early and updateSelection does not
			// run; the new labels keep the base color they were created with.
			Selected = -1;
		}

		private void updateSelection()
		{
			StepChartViewModel model = DataContext as StepChartViewModel;

			if (null == model)
				return;

			Brush lbrush = new SolidColorBrush(model.LeftColor);
			Brush lbrusha = new SolidColorBrush(model.LeftColorSelected);
			Brush rbrush = new SolidColorBrush(model.RightColor);
			Brush rbrusha = new SolidColorBrush(model.RightColorSelected);

			int i = 0;
			// The loop walks the steps rather than the labels, so their counts must match or the
			// label indexing fails.
			if (null != mLeftSteps)
			{
				foreach (StepInfo step in mLeftSteps)
				{
					mLeftLabels[i].Background = i == mSelected ? lbrusha : lbrush;
					i++;
				}
			}

			i = 0;
			if (null != mRightSteps)
			{
				foreach (StepInfo step in mRightSteps)
				{
					mRightLabels[i].Background = i == mSelected ? rbrusha : rbrush;
					i++;
				}
			}
		}


		/// <summary>
		/// Star widths are relative weights, so columns share the row in proportion to their step
		/// lengths.
		/// </summary>
		private ColumnDefinition createColumn(double width)
		{
			return new ColumnDefinition()
			{
				Width = new GridLength(width, GridUnitType.Star)
			};
		}

		private void setEmptyLabel(Grid grid)
		{
			Brush background = Brushes.Transparent;
			StepChartViewModel model = DataContext as StepChartViewModel;
			if (null != model)
			{
				background = new SolidColorBrush(model.BackgroundColor);
			}

			Label label = new Label()
			{
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch,
				Background = background,
				Foreground = Brushes.Black
			};

			// Clicking any gap clears the selection through UnselectStepsCommand.
			label.MouseLeftButtonDown += onClickEmpty;

			// The label goes in the most recently added column, so this call must directly follow
			// adding a gap column.
			Grid.SetColumn(label, grid.ColumnDefinitions.Count-1);
			grid.Children.Add(label);
		}

		private void onClickLeft(object sender, MouseButtonEventArgs e)
		{
			(DataContext as StepChartViewModel)?.SelectLeftStepCommand.Execute((int)(sender as Label).Content - 1);
		}
		private void onClickRight(object sender, MouseButtonEventArgs e)
		{
			(DataContext as StepChartViewModel)?.SelectRightStepCommand.Execute((int)(sender as Label).Content - 1);
		}
		private void onClickEmpty(object sender, MouseButtonEventArgs e)
		{
			(DataContext as StepChartViewModel)?.UnselectStepsCommand.Execute(null);
		}

	}
}
