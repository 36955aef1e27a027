/*
 * Coordinates one test pane, or a left and right pane for comparing two tests, with a single WPF
 * animation clock that drives video playback and chart cursors. The constructor builds a paired
 * view and view model for each test and subscribes to their events. OnResumeAsync then collects
 * each pane's Timeline into one ParallelTimeline, records the longest duration and builds the
 * clock through refreshClock. The playback, shift and seek paths rely on mClock and mTimeline, so
 * that setup must come first. Cursor drags, marker drags and step selections are converted between
 * chart positions in [0..1] and clock time, with each pane's BeginTime serving as the compare
 * offset; markers also set the loop bounds that are checked on every clock tick.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.App.Properties;
using dorviVo.App.Models;
using dorviVo.App.Utils;
using dorviVo.App.Utils.PdfReports;
using dorviVo.App.Utils.StateManager;
using dorviVo.App.ViewModels.Dialogs;
using dorviVo.App.Views;
using dorviVo.App.Views.Controls;
using dorviVo.Base;
using dorviVo.Base.FileOperator;
using dorviVo.Base.Utils;
using dorviVo.PdfReports;
using dorviVo.IxlaLio.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using PdfData = dorviVo.App.Utils.PdfReports.PdfData;
using ClockState = System.Windows.Media.Animation.ClockState;
using Duration = System.Windows.Duration;

namespace dorviVo.App.ViewModels
{
    /// <summary>
    /// View Model for the TestControlView.
    /// </summary>
    internal class TestControlViewModel : SubContentViewModel
    {
        /// <summary>
        /// Detailviews of the tests to display.
        /// </summary>
        private List<TestDetailView> mDetailViews = new List<TestDetailView>();

        /// <summary>
        /// ViewModels of the tests to display.
        /// </summary>
        private List<TestDetailViewModel> mDetailViewModels = new List<TestDetailViewModel>();
        
        /// <summary>
        /// Timeline for video timing.
        /// </summary>
        private ParallelTimeline mTimeline;

        /// <summary>
        /// Clock of the MediaElement
        /// </summary>
        private ClockGroupWrapper mClock;

        /// <summary>
        /// Lock object for <see cref="Wmp10NotAvailableShown"/>
        /// </summary>
        private object mWmp10NotAvailableLock = new object();
        
        /// <summary>
        /// Stores the duration of the video. Used to enforce updates with same value.
        /// </summary>
        private TimeSpan mDuration = TimeSpan.Zero;

        /// <summary>
        /// Stores the previous state of the video when cursor is moving in order to resume the state.
        /// </summary>
        private bool mWasVideoPlaying = false;

        /// <summary>
        /// Stores if the user is dragging the cursor along the timeline.
        /// </summary>
        private bool mCursorMoving = false;

        /// <summary>
        /// Stores the left marker position of the start of the current loop.
        /// </summary>
        private TimeSpan mLoopStartPos = TimeSpan.Zero;

        /// <summary>
        /// Stores the right marker position of the end of the current loop.
        /// </summary>
        private TimeSpan? mLoopEndPos = null;

        /// <summary>
        /// Stores the synchronization offset between the two tests.
        /// </summary>
        private double mCurrentOffset = 0;

        /// <summary>
        /// Stores if the video should be looped between both markers.
        /// </summary>
        private bool mLoopEnabled = false;
        
        /// <summary>
        /// <see cref="LoopStartPos"/>
        /// </summary>
        private TimeSpan LoopStartPos
        {
            get => mLoopStartPos;
            set
            {
                // The setter only stores the value and raises no notification, so the guard merely
                // skips an identical assignment.
                if (mLoopStartPos == value)
                {
                    return;
                }
                mLoopStartPos = value;
            }
        }

        /// <summary>
        /// <see cref="mLoopEndPos"/>
        /// </summary>
        private TimeSpan? LoopEndPos
        {
            get => mLoopEndPos;
            set
            {
                if (mLoopEndPos == value)
                {
                    return;
                }
                mLoopEndPos = value;
            }
        }
        

        /// <summary>
        /// <see cref="IsCompare"/>
        /// </summary>
        private bool mIsCompare = false;

        /// <summary>
        /// <see cref="DetailView"/>
        /// </summary>
        private Grid mDetailView;

        /// <summary>
        /// <see cref="VideoRatios"/>
        /// </summary>
        private Dictionary<double, string> mVideoRatios;

        /// <summary>
        /// <see cref="SelectedVideoRatio"/>
        /// </summary>
        private KeyValuePair<double,string> mSelectedVideoRatio = new KeyValuePair<double, string>(1, "x1.0");

        /// <summary>
        /// <see cref="IsVideoPlaying"/>
        /// </summary>
        private bool mIsVideoPlaying = false;

        /// <summary>
        /// <see cref="IsVideoAvailable"/>
        /// </summary>
        private bool mIsVideoAvailable = false;
        
        /// <summary>
        /// <see cref="IsLinked"/>
        /// </summary>
        private bool mIsLinked = true;

        /// <summary>
        /// <see cref="CurrentTimeLabel"/>
        /// </summary>
        private string mCurrentTimeLabel = "00:00.000";

        /// <summary>
        /// <see cref="CurrentTimeLabelB"/>
        /// </summary>
        private string mCurrentTimeLabelB = "00:00.000";

        /// <summary>
        /// <see cref="IsPdfExportAdditionalInfo"/>
        /// </summary>
        private bool mIsPdfExportAdditionalInfo = false;

        /// <summary>
        /// <see cref="IsVerticalIndicatorFocused"/>
        /// </summary>
        private bool mIsVerticalIndicatorFocused = true;

        /// <summary>
        /// Positions of the compare panes in mDetailViewModels, mDetailViews and
        /// mTimeline.Children, which all share the same order.
        /// </summary>
        public const int INDEX_LEFT = 0;
        public const int INDEX_RIGHT = 1;

        /// <summary>
        /// Initializes the underlying data structures depending of the <see cref="TestModel"/>.
        /// </summary>
        public TestControlViewModel()
        {
            // Keys are the SpeedRatio values applied to mTimeline; values are the labels shown for
            // them.
            VideoRatios = new Dictionary<double, string>
            {
                { 0.01, "x0.01" },
                { 0.1, "x0.1" },
                { 0.25, "x0.25" },
                { 0.5, "x0.5" },
                { 1, "x1.0" },
                { 2, "x2.0" }
            };

            // The pane count is fixed here, once per instance. Later changes to
            // TestModel.IsCompare only affect the IsCompare property read in OnResumeAsync, not
            // how many panes exist.
            bool isSingleTest = SimpleIoc.Default.GetInstance<TestModel>().IsCompare == false;
            if (!isSingleTest)
            {
                // The left pane is created and added first, so it lands at INDEX_LEFT in both
                // lists.
                TestDetailViewModel leftTestViewModel = new TestDetailViewModel(TestType.CompareLeft);
                TestDetailViewModel rightTestViewModel = new TestDetailViewModel(TestType.CompareRight);

                // Lets this class aggregate the playing and available flags and mirror overlay
                // visibility from one pane to the other.
                leftTestViewModel.PropertyChanged += OnDetailPropertyChanged;
                rightTestViewModel.PropertyChanged += OnDetailPropertyChanged;

                TestDetailView leftTestDetailView = new TestDetailView();
                TestDetailView rightTestDetailView = new TestDetailView();

                leftTestDetailView.DataContext = leftTestViewModel;
                rightTestDetailView.DataContext = rightTestViewModel;

                mDetailViewModels.Add(leftTestViewModel);
                mDetailViewModels.Add(rightTestViewModel);

                mDetailViews.Add(leftTestDetailView);
                mDetailViews.Add(rightTestDetailView);
            }
            else
            {
                TestDetailViewModel viewModel = new TestDetailViewModel(TestType.SingleTest);

                viewModel.PropertyChanged += OnDetailPropertyChanged;
                TestDetailView detailView = new TestDetailView();
                detailView.DataContext = viewModel;

                mDetailViewModels.Add(viewModel);
                mDetailViews.Add(detailView);
            }

            // Binds each view's marker dependency properties to its view model, so marker values
            // assigned here reach the views.
            for (int i = 0; i < mDetailViews.Count(); i++)
            {
                var bindingLeft = new Binding("LeftMarker");
                bindingLeft.Source = mDetailViewModels[i];
                mDetailViews[i].SetBinding(dorviVo.App.Views.TestDetailView.LeftMarkerProperty, bindingLeft);

                var bindingRight = new Binding("RightMarker");
                bindingRight.Source = mDetailViewModels[i];
                mDetailViews[i].SetBinding(dorviVo.App.Views.TestDetailView.RightMarkerProperty, bindingRight);
            }

            // Marker drags in a view become shared loop bounds and seeks; the player timeout shows
            // the one-off dialog.
            foreach (TestDetailView view in mDetailViews)
            {
                view.MarkerMoved += onMarkerMoved;
                view.Wmp10NotAvailable += onWmp10NotAvailable;
            }

            // Step selection sets markers and loop mode; a timeline change rebuilds the clock at
            // its current position.
            foreach (TestDetailViewModel viewModel in mDetailViewModels)
            {
                viewModel.StepSelected += onStepSelected;
                viewModel.TimelineChanged += onTimelineChanged;
            }
        }

        /// <inheritdoc cref="TestModel.IsDataExportAvailable"/>
        public bool IsDataExportAvailable
            => SimpleIoc.Default.GetInstance<IAppVariant>().IsAppVariant(AppVariantType.RawDataExport);
        
        /// <summary>
        /// Indicates, if different tests should be compared.
        /// </summary>
        public bool IsCompare
        {
            get => mIsCompare;
            set
            {
                if (value == mIsCompare)
                {
                    return;
                }
                mIsCompare = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets control containing the detail view.
        /// </summary>
        public FrameworkElement DetailView
        {
            get
            {
                // A single test returns its view directly. Compare mode builds one Grid with equal
                // star columns, each view in its own column, and caches it so the same views are
                // not added to a second parent.
                if (mDetailViews.Count == 1)
                {
                    return mDetailViews[0];
                }
                else
                {
                    if (mDetailView == null)
                    {
                        mDetailView = new Grid();

                        GridLength gridLength = new GridLength(1, GridUnitType.Star);

                        for (int i = 0; i < mDetailViews.Count; i++)
                        {
                            ColumnDefinition columnDefinition = new ColumnDefinition();
                            columnDefinition.Width = gridLength;
                            mDetailView.ColumnDefinitions.Add(columnDefinition);
                        }

                        for (int i = 0; i < mDetailViews.Count; i++)
                        {
                            Grid.SetColumn(mDetailViews[i], i);
                            mDetailView.Children.Add(mDetailViews[i]);
                        }
                    }
                    return mDetailView;
                }
            }
        }

        /// <summary>
        /// Provides a lookup for speed ratios and their labels.
        /// </summary>
        public Dictionary<double, string> VideoRatios
        {
            get => mVideoRatios;
            set
            {
                // Compares by reference, so assigning a new dictionary with equal contents still
                // raises a notification.
                if (ReferenceEquals(mVideoRatios, value))
                {
                    return;
                }
                mVideoRatios = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The currently selected video speed ratio.
        /// </summary>
        public KeyValuePair<double, string> SelectedVideoRatio
        {
            get => mSelectedVideoRatio;
            set
            {
                // Only the ratio key is compared, so a pair with the same key but a different
                // label is ignored.
                if (mSelectedVideoRatio.Key == value.Key)
                {
                    return;
                }
                mSelectedVideoRatio = value;
                RaisePropertyChanged();

                // Applies the ratio to mTimeline and rebuilds the clock, so mTimeline must already
                // have been built by OnResumeAsync.
                updateSpeedRatio(mSelectedVideoRatio.Key);
            }
        }

        /// <summary>
        /// Indicates, if at least one video is playing back.
        /// </summary>
        public bool IsVideoPlaying
        {
            get => mIsVideoPlaying;
            set
            {
                if (mIsVideoPlaying == value)
                {
                    return;
                }
                mIsVideoPlaying = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Indicates, if at least one video is available.
        /// </summary>
        public bool IsVideoAvailable
        {
            get => mIsVideoAvailable;
            set
            {
                if (mIsVideoAvailable == value)
                {
                    return;
                }
                mIsVideoAvailable = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Indiczates, if video playback and cursor position are linked together.
        /// </summary>
        public bool IsLinked
        {
            get => mIsLinked;
            set
            {
                if (mIsLinked == value)
                {
                    return;
                }
                mIsLinked = value;
                RaisePropertyChanged();
                
                // Step selection is allowed in each pane only while linked. While unlinked, cursor
                // releases adjust the compare offset instead of seeking.
                foreach (TestDetailViewModel viewModel in mDetailViewModels)
                {
                    viewModel.EnableSelectStep = mIsLinked;
                }
            }
        }
        
        /// <summary>
        /// Gets the current playback time of the (first) video.
        /// </summary>
        public string CurrentTimeLabel
        {
            get => mCurrentTimeLabel;
            set
            {
                if (mCurrentTimeLabel == value)
                {
                    return;
                }
                mCurrentTimeLabel = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets the current playback time of the second video in comapring view.
        /// </summary>
        public string CurrentTimeLabelB
        {
            get => mCurrentTimeLabelB;
            set
            {
                if (mCurrentTimeLabelB == value)
                {
                    return;
                }
                mCurrentTimeLabelB = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Indicates wether to include additional information like <see cref="dorviVo.Base.MeasurementType.Roll"/>
        /// in PDF export.
        /// </summary>
        public bool IsPdfExportAdditionalInfo
        {
            get => mIsPdfExportAdditionalInfo;
            set
            {
                if (value == mIsPdfExportAdditionalInfo)
                {
                    return;
                }
                mIsPdfExportAdditionalInfo = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Indicates wether to use focused or unfocused colors for markers.
        /// </summary>
        public bool IsVerticalIndicatorFocused
        {
            get => mIsVerticalIndicatorFocused;
            set
            {
                if (mIsVerticalIndicatorFocused == value)
                {
                    return;
                }
                mIsVerticalIndicatorFocused = value;
                // Pushes the focus state to every pane that has a chart; panes without a chart are
                // skipped.
                foreach (var testDetail in mDetailViewModels)
                {
                    if (testDetail.LineChart != null)
                    {
                        testDetail.LineChart.IsVerticalIndicatorFocused = value;
                    }
                }
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Visibility of the export buttons for the current app variant.
        /// </summary>
        public Visibility ExportButtonsVisibility
        {
            get
            {
                // Export buttons show in every variant except Web and Mobile.
                if (SimpleIoc.Default.GetInstance<IAppVariant>().IsNotAppVariantAny(AppVariantType.Web, AppVariantType.Mobile))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        #region Commands

        /// <summary>
        /// The backing field for <see cref="PlayPauseCommand"/>.
        /// </summary>
        private ICommand mPlayPauseCommand;

        /// <summary>
        /// Gets the command to play or pause all videos.
        /// </summary>
        public ICommand PlayPauseCommand
        {
            get
            {
                if (mPlayPauseCommand == null)
                {
                    // Pausing reads the clock time first and seeks back to it after the pause, so
                    // the clock is held at the position last observed while playing.
                    mPlayPauseCommand = new RelayCommand(() =>
                    {
                        if (IsVideoPlaying)
                        {
                            TimeSpan position = mClock.CurrentTime;
                            updateIsPlaying(false);
                            mClock.Seek(position);
                        }
                        else
                        {
                            updateIsPlaying(true);
                        }
                    });
                }
                return mPlayPauseCommand;
            }
        }

        /// <summary>
        /// The backing field for <see cref="ShiftCursorCommand"/>.
        /// </summary>
        private ICommand mShiftCursorCommand;

        /// <summary>
        /// Gets the command to shift the cursor by the specified amount of milliseconds.
        /// </summary>
        public ICommand ShiftCursorCommand
        {
            get
            {
                if (mShiftCursorCommand == null)
                {
                    mShiftCursorCommand = new RelayCommand<int>((shiftMillis) =>
                    {
                        // Shifting is ignored while playing or while cursor and playback are
                        // unlinked.
                        if (IsVideoPlaying || !IsLinked)
                        {
                            return;
                        }

                        TimeSpan duration = mDuration;
                        // The step is scaled by the speed ratio. For example, 100 ms at ratio 0.25
                        // moves 25 ms.
                        double millisOffset = mTimeline.SpeedRatio * shiftMillis;

                        TimeSpan position = mClock.CurrentTime.Add(TimeSpan.FromMilliseconds(millisOffset));

                        // A negative result wraps back from the end. With a 10000 ms duration,
                        // -2500 gives cycles 0 and becomes 7500; -12500 gives cycles -1, first
                        // becomes -2500, then 7500.
                        if(position.TotalMilliseconds < 0)
                        {
                            int cycles = (int)(position.TotalMilliseconds / duration.TotalMilliseconds);
                            position = position.Subtract(TimeSpan.FromMilliseconds(cycles * duration.TotalMilliseconds));
                            position = duration.Add(position);
                        }

                        // Catches any value that is still negative after wrapping.
                        if (position.TotalMilliseconds < 0)
                        {
                            position = TimeSpan.FromMilliseconds(0);
                        }

                        // A forward overshoot wraps to the start. With a 10000 ms duration, 12500
                        // gives cycles 1 and becomes 2500.
                        if (position.TotalMilliseconds > duration.TotalMilliseconds)
                        {
                            int cycles = (int)(position.TotalMilliseconds / duration.TotalMilliseconds);
                            position = position.Subtract(TimeSpan.FromMilliseconds(cycles * duration.TotalMilliseconds));
                        }

                        // Caps any value still beyond the end at the duration itself.
                        if (position.TotalMilliseconds > duration.TotalMilliseconds)
                        {
                            position = TimeSpan.FromMilliseconds(0).Add(duration);
                        }

                        mClock.Seek(position);
                    });
                }
                return mShiftCursorCommand;
            }
        }

        /// <summary>
        /// The backing field for <see cref="LinkChangedCommand"/>.
        /// </summary>
        private ICommand mLinkChangedCommand;

        /// <summary>
        /// Gets the command to change linked state.
        /// </summary>
        public ICommand LinkChangedCommand
        {
            get
            {
                if (mLinkChangedCommand == null)
                {
                    mLinkChangedCommand = new RelayCommand(() =>
                    {
                        // Goes through the property so the linked state also reaches each pane's
                        // step selection.
                        IsLinked = !IsLinked;
                    });
                }
                return mLinkChangedCommand;
            }
        }

        /// <summary>
        /// The backing field for <see cref="DataExportCommand"/>.
        /// </summary>
        private ICommand mDataExportCommand;

        /// <summary>
        /// Gets the command to export the currently displayed tests as CSV.
        /// </summary>
        public ICommand DataExportCommand
        {
            get
            {
                if (mDataExportCommand == null)
                {
                    mDataExportCommand = new RelayCommand(() =>
                    {
                        // Opens a folder picker and stops if the user does not confirm. Otherwise
                        // each pane's test is exported to the chosen folder, one after another in
                        // pane order.
                        HandleExceptions(async () =>
                        {
                            var dlg = new System.Windows.Forms.FolderBrowserDialog();
                            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                                return;

                            var fileOperator = SimpleIoc.Default.GetInstance<IFileOperator>();
                            foreach(TestDetailViewModel viewModel in mDetailViewModels)
                            {
                                await fileOperator.ExportCsvDataAsync(viewModel.Test, dlg.SelectedPath);
                            }
                        });
                    });
                }
                return mDataExportCommand;
            }
        }

        /// <summary>
        /// The backing field for <see cref="PdfExportCommand"/>.
        /// </summary>
        private ICommand mPdfExportCommand;

        /// <summary>
        /// Gets, the command to export displayed tests as PDF.
        /// </summary>
        public ICommand PdfExportCommand
        {
            get
            {
                // Logs on every access to the getter, not only when the command is first created.
                SimpleIoc.Default.GetInstance<ILogger>().Log("Get PDF export command", LogTag.Export);

                if (mPdfExportCommand == null)
                {
                    mPdfExportCommand = new RelayCommand(() =>
                    {
                        HandleExceptions(async () =>
                        {
                            SimpleIoc.Default.GetInstance<ILogger>().Log("Start PDF export", LogTag.Export);
                            // Busy mode stays active until the using block disposes, after the PDF
                            // has been generated.
                            using (await SimpleIoc.Default.GetInstance<StateManager>().EnterBusyModeAsync().ConfigureAwait(false))
                            {
                                // Stop playback in order to fix bitmap creation
                                if (IsVideoPlaying)
                                {
                                    SimpleIoc.Default.GetInstance<ILogger>().Log("Stop video playback due to pdf export",
                                                                                        LogTag.Export);
                                    // Runs the same toggle as the play button, so the current
                                    // clock position is kept while paused.
                                    PlayPauseCommand.Execute(null);
                                }

                                // Generation runs on a pool thread. createPdf returns to the UI
                                // dispatcher only to render each view's bitmaps.
                                await Task.Run(async () =>
                                {
                                    SimpleIoc.Default.GetInstance<ILogger>().Log("Backround PDF generation started",
                                                                                        LogTag.Export);
                                    await createPdf();
                                    SimpleIoc.Default.GetInstance<ILogger>().Log("Backround PDF generation finished",
                                                                                        LogTag.Export);
                                }).ConfigureAwait(false);
                            }

                            SimpleIoc.Default.GetInstance<ILogger>().Log("PDF export finished", LogTag.Export);
                        });
                    });
                }
                return mPdfExportCommand;
            }
        }
        /// <summary>
        /// The backing field for <see cref="PdfExportAdditionalInfoCommand"/> command.
        /// </summary>
        private ICommand mPdfExportAdditionalInfoCommand;

        /// <summary>
        /// Gets the command to enable/disable <see cref="IsPdfExportAdditionalInfo"/>.
        /// </summary>
        public ICommand PdfExportAdditionalInfoCommand
        {
            get
            {
                if (mPdfExportAdditionalInfoCommand == null)
                {
                    mPdfExportAdditionalInfoCommand = new RelayCommand(() =>
                    {
                        IsPdfExportAdditionalInfo = !IsPdfExportAdditionalInfo;
                    });
                }
                return mPdfExportAdditionalInfoCommand;
            }
        }
        #endregion

        /// <summary>
        /// Handles <see cref="SubContentViewModel.PropertyChanged"/> returnd by <see cref="TestDetailViewModel"/>.
        /// </summary>
        /// <param name="sender">Sending <see cref="TestDetailViewModel"/></param>
        /// <param name="e">Arguments depending on which <see cref="PropertyChangedEventArgs"/> occured.</param>
        private void OnDetailPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The combined flag is true as soon as any pane is playing, and false only when none
            // is.
            if (e.PropertyName == nameof(TestDetailViewModel.IsVideoPlaying))
            {
                bool isPlaying = false;
                foreach (TestDetailViewModel viewModel in mDetailViewModels)
                {
                    if (viewModel.IsVideoPlaying)
                    {
                        isPlaying = true;
                        break;
                    }
                }
                IsVideoPlaying = isPlaying;
            }
            else if (e.PropertyName == nameof(TestDetailViewModel.IsVideoAvailable))
            {
                // Same aggregation for availability: true if any pane has a video.
                bool isAvail = false;
                foreach (TestDetailViewModel viewModel in mDetailViewModels)
                {
                    if (viewModel.IsVideoAvailable)
                    {
                        isAvail = true;
                        break;
                    }
                }
                IsVideoAvailable = isAvail;
            }
            else if (e.PropertyName == nameof(TestDetailViewModel.LineChart))
            {
                // When a pane's chart instance is set, this class subscribes to that chart's
                // cursor events. Handling stops once the sending pane is found.
                foreach (TestDetailViewModel viewModel in mDetailViewModels)
                {
                    if (viewModel == sender)
                    {
                        if (viewModel.LineChart != null)
                        {
                            viewModel.LineChart.CursorMoved += OnCursorMoved;
                            viewModel.LineChart.CursorReleased += OnCursorReleased;
                        }
                        return;
                    }
                }
            }
            else if (e.PropertyName == nameof(TestDetailViewModel.IsLeftCOPVisible))
            {
                // Overlay toggles are copied to every other pane, so both compare panes show the
                // same overlays. A single pane has no other pane to update.
                foreach (var testDetailViewModel in mDetailViewModels)
                {
                    if (testDetailViewModel != sender)
                    {
                        testDetailViewModel.IsLeftCOPVisible = ((TestDetailViewModel)sender).IsLeftCOPVisible;
                    }
                }
            }
            else if (e.PropertyName == nameof(TestDetailViewModel.IsRightCOPVisible))
            {
                foreach (var testDetailViewModel in mDetailViewModels)
                {
                    if (testDetailViewModel != sender)
                    {
                        testDetailViewModel.IsRightCOPVisible = ((TestDetailViewModel)sender).IsRightCOPVisible;
                    }
                }
            }
            else if (e.PropertyName == nameof(TestDetailViewModel.IsCenterCOPVisible))
            {
                foreach (var testDetailViewModel in mDetailViewModels)
                {
                    if (testDetailViewModel != sender)
                    {
                        testDetailViewModel.IsCenterCOPVisible = ((TestDetailViewModel)sender).IsCenterCOPVisible;
                    }
                }
            }
            else if (e.PropertyName == nameof(TestDetailViewModel.IsLeftCOPLineVisible))
            {
                foreach (var testDetailViewModel in mDetailViewModels)
                {
                    if (testDetailViewModel != sender)
                    {
                        testDetailViewModel.IsLeftCOPLineVisible = ((TestDetailViewModel)sender).IsLeftCOPLineVisible;
                    }
                }
            }
            else if (e.PropertyName == nameof(TestDetailViewModel.IsRightCOPLineVisible))
            {
                foreach (var testDetailViewModel in mDetailViewModels)
                {
                    if (testDetailViewModel != sender)
                    {
                        testDetailViewModel.IsRightCOPLineVisible = ((TestDetailViewModel)sender).IsRightCOPLineVisible;
                    }
                }
            }
            else if (e.PropertyName == nameof(TestDetailViewModel.IsCyclogramVisible))
            {
                foreach (var testDetailViewModel in mDetailViewModels)
                {
                    if (testDetailViewModel != sender)
                    {
                        testDetailViewModel.IsCyclogramVisible = ((TestDetailViewModel)sender).IsCyclogramVisible;
                    }
                }
            }
        }
        
        /// <summary>
        /// Handles changed of timeline. Refreshes clock.
        /// </summary>
        /// <param name="sender">Ignored.</param>
        /// <param name="args">Ignored.</param>
        private void onTimelineChanged(object sender, TimelineChangedEventArgs args)
        {
            // Keeps the current position across the rebuild; before any clock exists it starts at
            // zero.
            TimeSpan position = mClock?.CurrentTime ?? TimeSpan.Zero;

            refreshClock(position);
        }
        
        /// <summary>
        /// Handles change of cursor position on charts. Interrupts playback.
        /// </summary>
        /// <param name="sender">Sending <see cref="LineChartViewModel"/>.</param>
        /// <param name="args">Containing the new position arguments.</param>
        private void OnCursorMoved(object sender, CursorMovedEventArgs args)
        {
            // While unlinked, drags do not move the clock; the release is handled as an offset
            // change instead.
            if (!mIsLinked)
            {
                return;
            }

            // On the first move of a drag, remembers whether playback was running and pauses, so
            // the video does not run under the dragged cursor.
            if (!mCursorMoving)
            {
                mCursorMoving = true;
                mWasVideoPlaying = IsVideoPlaying;
                updateIsPlaying(false);
            }

            // Each move seeks the shared clock to the time under the cursor.
            updateResumePosition(args.NewPosition, sender as LineChartViewModel);
        }

        /// <summary>
        /// Handles change of cursor position on charts. Resumes playback.
        /// </summary>
        /// <param name="sender">Sending <see cref="LineChartViewModel"/>.</param>
        /// <param name="args">Containing the new position arguments.</param>
        private void OnCursorReleased(object sender, CursorReleasedEventArgs args)
        {
            // While unlinked, a release re-aligns the two compare panes around the released
            // position.
            if (!mIsLinked)
            {
                offsetChanged(sender as LineChartViewModel, args.Position);
                return;
            }

            // Seeks a final time, ends the drag, and resumes only if playback was running when the
            // drag began.
            updateResumePosition(args.Position, sender as LineChartViewModel);

            mCursorMoving = false;

            if (mWasVideoPlaying)
            {
                updateIsPlaying(true);
            }
        }

        /// <summary>
        /// Formats a time string based on the state of the <see cref="System.Windows.Media.Animation.Clock"/>.
        /// </summary>
        /// <param name="c">The <see cref="System.Windows.Media.Animation.Clock"/> used to determine the current time.</param>
        /// <returns>The formatted time label as string</returns>
        private static string GetTimeLabel(System.Windows.Media.Animation.Clock c)
        {
            // Minutes are truncated from TotalMinutes, so they can exceed 59. For example, 125.5 s
            // gives "02:05.500". Seconds and milliseconds are zero-padded with invariant culture.
            // A clock with no current time yields the zero label.
            if (c.CurrentTime is TimeSpan time)
            {
                int minutes = (time).TotalMinutes is double x ? (int)x : default;
                string minutesStr = minutes >= 10 ? minutes.ToString() : "0" + minutes.ToString();
                string secondsStr = time.Seconds.ToString("D2", System.Globalization.CultureInfo.InvariantCulture);
                string millisecondsStr = time.Milliseconds.ToString("D3", System.Globalization.CultureInfo.InvariantCulture);

                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}:{1}.{2}",
                                     minutesStr, secondsStr, millisecondsStr);
            }
            return "00:00.000";
        }

        /// <summary>
        /// Handles the CurrentTimeInvalidated event of <see cref="ClockGroupWrapper"/>.
        /// Updates the time label and restarts the clock in case loop modus is enabled.
        /// </summary>
        /// <param name="sender">Ignored.</param>
        /// <param name="e">Ignored.</param>
        private void onCurrentTimeInvalidated(object sender, EventArgs e)
        {
            // Runs on every clock time invalidation. It enforces loop bounds, stops playback at
            // the end, and refreshes the time labels.
            if (mClock != null)
            {
                if (IsVideoPlaying && mLoopEnabled)
                {
                    // While looping, any time before the start or at or after the end jumps back
                    // to the start. With start 2 s and end 5 s, a tick at 5.01 s seeks to 2 s and
                    // keeps playing.
                    if (mClock.CurrentTime < LoopStartPos || (LoopEndPos.HasValue &&
                                                              mClock.CurrentTime >= LoopEndPos.Value))
                    {
                        mClock.Pause();
                        mClock.Clock.Controller.Seek(LoopStartPos, TimeSeekOrigin.BeginTime);
                        mClock.Play();
                    }
                }
                else if (IsVideoPlaying)
                {
                    // Without looping, reaching the longest duration ends playback.
                    if (mClock.CurrentTime >= mDuration)
                    {
                        if (mLoopEnabled)
                        {
                            mClock.Clock.Controller.Seek(LoopStartPos, TimeSeekOrigin.BeginTime);
                        }
                        else
                        {
                            // The flag is cleared before refreshClock, so the rebuilt clock at
                            // zero stays paused. refreshClock also pauses each pane.
                            IsVideoPlaying = false;
                            mClock.Pause();
                            refreshClock(TimeSpan.Zero);
                        }
                    }
                }

                // In compare mode each label shows its child clock's own time, so the left and
                // right labels differ by the compare offset. Child 0 is the left pane.
                if (IsCompare)
                {
                    if (mClock.Clock.Children.Count >= 2)
                    {
                        var timing = mClock.Clock.Children[0];
                            CurrentTimeLabel = GetTimeLabel(timing);

                        var timingB = mClock.Clock.Children[1];
                            CurrentTimeLabelB = GetTimeLabel(timingB);
                    }
                }
                else
                {
                    // A single test shows the group clock's time.
                    CurrentTimeLabel = GetTimeLabel(mClock.Clock);

                }
            }
        }

        /// <summary>
        /// Creates a Therapeut Report PDF using all visible tests.
        /// </summary>
        /// <returns><see cref="Task"/></returns>
        private async Task createPdf()
        {
            // Builds one PdfData per pane, in pane order, and stops early when there are none.
            IFileOperator fileOperator = SimpleIoc.Default.GetInstance<IFileOperator>();

            List<PdfData> tests = new List<PdfData>();
            for (int i = 0; i < mDetailViewModels.Count; i++)
            {
                TestBO test = mDetailViewModels[i].Test;
                // The views are UI elements, so their bitmaps are rendered on the application
                // dispatcher and awaited from the pool thread.
                PdfBitmaps bitmaps = await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    return mDetailViews[i].GetPdfBitmaps();
                }).Task.ConfigureAwait(false);

                // The gait data covers the span between the pane's current left and right markers.
                GaitCycleData gaitCycleData = mDetailViewModels[i].LineChart.GetGaitCycleData(mDetailViewModels[i].LeftMarker, mDetailViewModels[i].RightMarker);

                tests.Add(new PdfData(test, bitmaps, gaitCycleData));
            }

            if (tests.Count == 0)
            {
                return;
            }

            // The file operator supplies the report paths for these tests; a false result from the
            // reporter becomes an exception with the resource error text.
            List<string> paths = fileOperator.GetReportPaths(tests.Select(t => t.Test)).ToList();
            if (!PdfReporter.CreateTherapeutReport(paths, tests, IsPdfExportAdditionalInfo))
            {
                throw new Exception(Resources.Error_Could_Not_Create_PDF_Report);
            }

            // Opens the first path through the shell, i.e. with the system's default handler for
            // the file.
            Process.Start(new ProcessStartInfo(paths.First()) { UseShellExecute = true });
        }

        /// <summary>
        /// Handles changes of <em>StepNr</em> on charts.
        /// </summary>
        /// <param name="obj">Sending obj. Should be <see cref="TestDetailViewModel"/>.</param>
        /// <param name="args">Arguments. Desired step nr.</param>
        private void onStepSelected(object obj, StepSelectedEventArgs args)
        {
            // Clears the step selection in the other panes, so only the sender keeps a selected
            // step.
            TestDetailViewModel viewModel = obj as TestDetailViewModel;

            foreach (TestDetailViewModel detailViewModel in mDetailViewModels)
            {
                if (detailViewModel != viewModel)
                {
                    detailViewModel.StepChart?.ResetSelectedStep();
                }
            }

            int n = args.Number;

            // -1 marks "no step found" for both chart positions.
            double left = -1, right = -1;
            TimeSpan? leftTime = null, rightTime = null;

            if (viewModel != null && viewModel.LineChart != null && n >= 0)
            {
                // GetSteps returns two lists of (start, end) chart positions. If both lists have
                // step n, the span runs from the earlier start to the later end; for example
                // (0.20, 0.30) and (0.25, 0.35) give 0.20 to 0.35. If only one list has it, the
                // span runs from that start to position 1.
                var pair = viewModel.LineChart.GetSteps();

                if (pair.Item1.Count > n && pair.Item2.Count > n)
                {
                    var pairLeft = pair.Item1[n];
                    var pairRight = pair.Item2[n];
                    left = Math.Min(pairLeft.Item1, pairRight.Item1);
                    right = Math.Max(pairLeft.Item2, pairRight.Item2);
                }
                else if (pair.Item1.Count <= n && pair.Item2.Count > n)
                {
                    left = pair.Item2[n].Item1;
                    right = 1;
                }
                else if (pair.Item1.Count > n && pair.Item2.Count <= n)
                {
                    left = pair.Item1[n].Item1;
                    right = 1;
                }

                // Only positive positions are converted, so a step starting exactly at 0 leaves
                // leftTime null, which disables loop mode further down.
                if (left > 0)
                {
                    leftTime = viewModel.LineChart.PositionToTime(left);
                }
                if (right > 0)
                {
                    rightTime = viewModel.LineChart.PositionToTime(right);
                }
            }

            // In compare mode the sender's local times are moved into shared clock time by adding
            // its BeginTime.
            if (mDetailViewModels.Count == 2)
            {
                if (leftTime.HasValue)
                {
                    leftTime += viewModel.GetTimeline().BeginTime ?? TimeSpan.Zero;
                }

                if (rightTime.HasValue)
                {
                    rightTime += viewModel.GetTimeline().BeginTime ?? TimeSpan.Zero;
                }
            }

            // Each pane gets the same clock time, converted back to its own chart by subtracting
            // its BeginTime. For example, with the sender at BeginTime 300 ms and a step at 1.0 s,
            // a right pane at BeginTime 0 gets 1.3 s.
            for (int i = 0; i < mDetailViewModels.Count; i++)
            {
                TestDetailViewModel viewmodel = mDetailViewModels[i];

                if (leftTime.HasValue && viewmodel.LineChart != null)
                {
                    TimeSpan lTime = leftTime.Value;
                    if (mDetailViewModels.Count == 2)
                    {
                        lTime -= viewmodel.GetTimeline().BeginTime ?? TimeSpan.Zero;
                    }

                    viewmodel.LeftMarker = viewmodel.LineChart.TimeToPosition(lTime);
                }
                else
                {
                    viewmodel.LeftMarker = -1;
                }

                if (rightTime.HasValue && viewmodel.LineChart != null)
                {
                    TimeSpan rTime = rightTime.Value;
                    if (mDetailViewModels.Count == 2)
                    {
                        rTime -= viewmodel.GetTimeline().BeginTime ?? TimeSpan.Zero;
                    }
                    viewmodel.RightMarker = viewmodel.LineChart.TimeToPosition(rTime);
                }
                else
                {
                    viewmodel.RightMarker = -1;
                }
            }
            
            // Loop bounds are set in clock time; without a start time, loop mode and all markers
            // are cleared.
            if (leftTime.HasValue)
            {
                enableLoopMode(leftTime.Value, rightTime);
            }
            else
            {
                disableLoopMode();
            }

            // Simulates a drag and release at the step start, so the clock seeks there and resumes
            // if it was playing.
            if (viewModel.LineChart != null && left >= 0)
            {
                OnCursorMoved(viewModel.LineChart, new CursorMovedEventArgs(left));
                OnCursorReleased(viewModel.LineChart, new CursorReleasedEventArgs(left));
            }
        }

        /// <summary>
        /// Handles markerMoved events and updates the cursors and looping.
        /// </summary>
        /// <param name="obj">The sender. Should be <see cref="TestDetailView"/>.</param>
        /// <param name="args">Settings of the marker.</param>
        private void onMarkerMoved(object obj, MarkerMovedEventArgs args)
        {
            // Only marker events from a detail view are handled.
            if(!(obj is TestDetailView))
            {
                return;
            }

            // Dragging the left or right marker manually clears all step selections.
            if (args.Type == MarkerType.Left || args.Type == MarkerType.Right)
            {
                foreach (TestDetailViewModel viewModel in mDetailViewModels)
                {
                    viewModel.StepChart?.ResetSelectedStep();
                }
            }

            TestDetailViewModel lineChartViewModel = null;
            // Finds the sender's view model through the shared list index.
            for (int i = 0; i < mDetailViews.Count; i++)
            {
                if(mDetailViews[i] == obj)
                {
                    lineChartViewModel = mDetailViewModels[i];
                    break;
                }
            }

            if(lineChartViewModel == null)
            {
                return;
            }

            // Converts the marker position to the sending chart's local time, then in compare mode
            // to clock time by adding that pane's BeginTime.
            TimeSpan time = lineChartViewModel.LineChart.PositionToTime(args.Position);
            if (mDetailViewModels.Count == 2)
            {
                time += lineChartViewModel.GetTimeline().BeginTime ?? TimeSpan.Zero;
            }

            // Each pane places the marker at the same clock time in its own chart.
            // updateResumePosition seeks the clock once per pane, and the last pane's seek is the
            // one that remains.
            foreach (TestDetailViewModel viewModel in mDetailViewModels)
            {
                TimeSpan offset = time - (viewModel.GetTimeline().BeginTime ?? TimeSpan.Zero);

                double pos = viewModel.LineChart.TimeToPosition(offset);
                if (args.Type == MarkerType.Left)
                {
                    viewModel.LeftMarker = pos;
                }
                else if (args.Type == MarkerType.Right)
                {
                    viewModel.RightMarker = pos;
                }
                updateResumePosition(pos, viewModel.LineChart);
            }

            // Loop bounds follow the markers in clock time; whether looping is active is left
            // unchanged.
            if (args.Type == MarkerType.Left)
            {
                LoopStartPos = time;
            }
            else if (args.Type == MarkerType.Right)
            {
                LoopEndPos = time;
            }
        }

        /// <summary>
        /// Handles timeout of the WMP player initialization in case it is not installed.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="args">args.</param>
        private void onWmp10NotAvailable(object sender, EventArgs args)
        {
            // The flag lives on the shared TestModel, so once it is set, later notifications from
            // any pane skip the dialog.
            bool shown = false;
            TestModel testModel = SimpleIoc.Default.GetInstance<TestModel>();
            lock (mWmp10NotAvailableLock)
            {
                //show dialog if not already shown
                if(!testModel.Wmp10NotAvailableShown)
                {
                    shown = true;
                    testModel.Wmp10NotAvailableShown = true;
                }
            }

            if(shown)
            {
                DialogViewModel dialog = new DialogViewModel(Resources.Wmp10_Dialog_Title,
                                                             Resources.Wmp10_Dialog_Text,
                                                             Resources.Common_Ok,
                                                             null,
                                                             null);

                // The dialog task is not awaited, so the handler returns immediately.
                SimpleIoc.Default.GetInstance<StateManager>().ShowDialogAsync(dialog);
            }
        }

        /// <summary>
        /// Syncs views in case one changed offset.
        /// </summary>
        /// <param name="lineChart">Changed chart.</param>
        /// <param name="newPos">Pos where it changed.</param>
        private void offsetChanged(LineChartViewModel lineChart, double newPos)
        {
            // Offsets only exist between two compare panes.
            if (mDetailViewModels.Count != 2)
            {
                return;
            }

            // Identifies the released pane by its chart; the other pane keeps its current local
            // time.
            int idx = lineChart == mDetailViewModels[INDEX_LEFT].LineChart ? INDEX_LEFT : INDEX_RIGHT;
            int other = idx == INDEX_LEFT ? INDEX_RIGHT : INDEX_LEFT;

            // position is the released chart's local time, and realTime is the other pane's local
            // time under the current offsets. Their difference is negated for the right pane, so a
            // positive value always means the left pane starts later. For example, releasing the
            // left pane at 2.0 s while the right pane shows 3.0 s gives +1000, so left BeginTime
            // becomes 1000 ms and right becomes 0.
            TimeSpan position = mDetailViewModels[idx].LineChart.PositionToTime(newPos);
            TimeSpan realTime = mClock.CurrentTime - (mTimeline.Children[other].BeginTime ?? TimeSpan.Zero);

            double newOffset = realTime.TotalMilliseconds - position.TotalMilliseconds;
            if (idx == INDEX_RIGHT)
            {
                newOffset *= -1;
            }
            TimeSpan offset = TimeSpan.FromMilliseconds(Math.Abs(newOffset));
            if (newOffset > 0)
            {
                mTimeline.Children[INDEX_LEFT].BeginTime = offset;
                mTimeline.Children[INDEX_RIGHT].BeginTime = TimeSpan.Zero;
            }
            else
            {
                mTimeline.Children[INDEX_LEFT].BeginTime = TimeSpan.Zero;
                mTimeline.Children[INDEX_RIGHT].BeginTime = offset;
            }

            // Puts the clock where the other pane shows its previous local time under the new
            // offsets; in the example this is 3000 ms.
            TimeSpan resumePos = (realTime + (mTimeline.Children[other].BeginTime ?? TimeSpan.Zero));

            mCurrentOffset = newOffset;
            // The duration becomes the latest end across both panes including offsets. For
            // example, 8 s and 10 s with the left pane offset by 3 s gives 11 s.
            mDuration = TimeSpan.Zero;
            for (int i = 0; i < mDetailViewModels.Count; i++)
            {
                TimeSpan time = mDetailViewModels[i].LineChart.GetDuration() + (mTimeline.Children[i].BeginTime ?? TimeSpan.Zero);
                if (time > mDuration)
                {
                    mDuration = time;
                }
            }

            // The clock is rebuilt because the timeline children's BeginTime values changed.
            refreshClock(resumePos);
        }
        
        /// <summary>
        /// Updates <see cref="IsVideoPlaying"/>-state of all containing <see cref="TestDetailView"/>s.
        /// </summary>
        /// <param name="isPlaying">Desired state.</param>
        private void updateIsPlaying(bool isPlaying)
        {
            // Updates the clock first, then each pane. Each pane's change re-enters
            // OnDetailPropertyChanged, which recomputes IsVideoPlaying.
            if (isPlaying)
            {
                mClock?.Play();
            }
            else
            {
                mClock?.Pause();
            }

            foreach (TestDetailViewModel viewModel in mDetailViewModels)
            {
                viewModel.IsVideoPlaying = isPlaying;
            }
        }

        /// <summary>
        /// Refreshes the used <see cref="ClockGroupWrapper"/> to represent the new <see cref="Timeline"/>.
        /// </summary>
        /// <param name="newPosition">New position of <see cref="ClockGroupWrapper"/>.</param>
        private void refreshClock(TimeSpan? newPosition = null)
        {
            // Captures the playing state before it is cleared, so playback can resume on the new
            // clock.
            bool wasPlaying = IsVideoPlaying;

            // Without an explicit position, the current clock time is used; negative positions are
            // clamped to zero.
            TimeSpan position = newPosition ?? (mClock != null ? mClock.CurrentTime : TimeSpan.Zero);
            if (position < TimeSpan.Zero)
            {
                position = TimeSpan.Zero;
            }

            updateIsPlaying(false);

            // A fresh clock is created from mTimeline so its current speed ratio and offsets take
            // effect. The tick handler is attached to it.
            mClock = new ClockGroupWrapper(mTimeline);
            mClock.Clock.CurrentTimeInvalidated += onCurrentTimeInvalidated;
            // Child clocks are handed to the panes by index, which relies on OnResumeAsync adding
            // the timeline children in pane order.
            for (int i = 0; i < mClock.Clock.Children.Count; i++)
            {
                mDetailViewModels[i].SetClock(mClock.Clock.Children[i] as ClockGroup);
            }

            mClock.Seek(position);

            if (wasPlaying)
            {
                updateIsPlaying(true);
            }
        }

        /// <summary>
        /// Updates the <see cref="mTimeline"/>'s <see cref="Timeline.SpeedRatio"/> and refreshes the clock.
        /// </summary>
        /// <param name="newRatio">The new speed ratio.</param>
        private void updateSpeedRatio(double newRatio)
        {
            // Rebuilds the clock without a position, so playback continues from the current clock
            // time at the new speed.
            mTimeline.SpeedRatio = newRatio;
            refreshClock();
        }

        /// <summary>
        /// Updates the resume position to continue later.
        /// </summary>
        /// <param name="position">Where to go (range [0..1])</param>
        /// <param name="lineChart">Which chart is affected.</param>
        private void updateResumePosition(double position, LineChartViewModel lineChart)
        {
            // Maps a chart fraction to milliseconds over the chart's first-to-last timestamp span.
            // For example, with a 12000 ms span, 0.25 gives 3000 ms. Values outside [0..1] are
            // clamped, and a chart without timestamps leaves the clock untouched.
            var pair = lineChart.GetFirstAndLastTimestamp();
            if (!pair.HasValue)
            {
                return;
            }

            double range = pair.Value.Last - pair.Value.First;
            if (position < 0)
            {
                position = 0;
            }
            if (position > 1)
            {
                position = 1;
            }

            TimeSpan time = TimeSpan.FromMilliseconds(range * position);

            // Only charts belonging to one of the panes are used.
            TestDetailViewModel test = mDetailViewModels.Where(elem => elem.LineChart == lineChart).FirstOrDefault();
            if (test == null)
            {
                return;
            }

            // In compare mode, time on the pane that starts later is pushed forward by the offset.
            // For example, an offset of -500 on the right pane adds 500 ms.
            if (mDetailViewModels.Count == 2)
            {
                if (lineChart == mDetailViewModels[0].LineChart && mCurrentOffset > 0)
                {
                    time += TimeSpan.FromMilliseconds(mCurrentOffset);
                }

                if (lineChart == mDetailViewModels[1].LineChart && mCurrentOffset < 0)
                {
                    time -= TimeSpan.FromMilliseconds(mCurrentOffset);
                }
            }

            mClock.Seek(time);
        }

        /// <summary>
        /// Enables <em>looping</em>-modus and sets positions.
        /// </summary>
        /// <param name="start"><see cref="TimeSpan"/> of the start.</param>
        /// <param name="end"><see cref="TimeSpan"/> of the end. Can be <em>null</em>.</param>
        private void enableLoopMode(TimeSpan start, TimeSpan? end)
        {
            // Sets both bounds in clock time and turns looping on; a null end loops up to the
            // end-of-playback handling.
            LoopStartPos = start;
            LoopEndPos = end;
            mLoopEnabled = true;
        }

        /// <summary>
        /// Disables <em>looping</em>-modus and resets all steps.
        /// </summary>
        private void disableLoopMode()
        {
            // Resets every pane's markers to the -1 sentinel and clears any selected step before
            // turning looping off.
            foreach (TestDetailViewModel viewModel in mDetailViewModels)
            {
                viewModel.LeftMarker = -1;
                viewModel.RightMarker = -1;
                viewModel.StepChart?.ResetSelectedStep();
            }
            mLoopEnabled = false;
        }

        /// <summary>
        /// In single view initializes the marker positions to encapsulate all measured period.
        /// </summary>
        private void InitializeMarkersForAnalysis()
        {
            // Only a single test gets initial markers; compare panes start without markers.
            if (mDetailViewModels.Count != 1)
            {
                return;
            }

            var viewModel = mDetailViewModels.Single();

            // Positions 0 and 1 map to the chart's first and last times, so the markers and loop
            // span the whole recording. The chart must exist at this point.
            TimeSpan left = viewModel.LineChart.PositionToTime(0);
            TimeSpan right = viewModel.LineChart.PositionToTime(1);

            if (mDetailViewModels.Count == 2)
            {
                left += viewModel.GetTimeline().BeginTime ?? TimeSpan.Zero;
                right += viewModel.GetTimeline().BeginTime ?? TimeSpan.Zero;
            }

            foreach (TestDetailViewModel model in mDetailViewModels)
            {
                if (model.LineChart != null)
                {
                    TimeSpan lTime = left;
                    if (mDetailViewModels.Count == 2)
                    {
                        lTime -= model.GetTimeline().BeginTime ?? TimeSpan.Zero;
                    }
                    model.LeftMarker = model.LineChart.TimeToPosition(lTime);
                }
                else
                {
                    model.LeftMarker = -1;
                }
                
                if (model.LineChart != null)
                {
                    TimeSpan rTime = right;
                    if (mDetailViewModels.Count == 2)
                    {
                        rTime -= model.GetTimeline().BeginTime ?? TimeSpan.Zero;
                    }
                    model.RightMarker = model.LineChart.TimeToPosition(rTime);
                }
                else
                {
                    model.RightMarker = -1;
                }
                
                enableLoopMode(left, right);
            }
        }

        #region overrides
        /// <inheritdoc cref="IBackHandler.HandleNavigateAsync"/>
        public override async Task<bool> HandleNavigateAsync(INavigationState destination)
        {
            // The navigation result comes from RecordHelper's handling of an unsaved test.
            return await RecordHelper.HandleUnsavedTestAsync(destination).ConfigureAwait(false);
        }

        /// <inheritdoc cref="INavigationListener.OnResumeAsync"/>
        public override async Task OnResumeAsync()
        {
            // Continues on the UI thread, since WPF timelines and clocks are built here. Busy mode
            // is held until setup ends.
            using (await SimpleIoc.Default.GetInstance<StateManager>().EnterBusyModeAsync().ConfigureAwait(true))
            {
                IsCompare = SimpleIoc.Default.GetInstance<TestModel>().IsCompare;
                Console.WriteLine("IsCompare: " + IsCompare);

                // A new parent timeline is built on every resume. FillBehavior.Stop stops the
                // clock at the end of its active period rather than holding the last value.
                // SlipBehavior.Slip lets the group slip against its parent while media buffers.
                mTimeline = new ParallelTimeline(TimeSpan.Zero, Duration.Automatic);
                mTimeline.FillBehavior = FillBehavior.Stop;
                mTimeline.SlipBehavior = SlipBehavior.Slip;
                mDuration = TimeSpan.Zero;

                foreach (TestDetailViewModel viewModel in mDetailViewModels)
                {
                    // Each pane is resumed before its timeline and chart are read. Adding the
                    // children in pane order keeps index alignment for refreshClock.
                    await viewModel.OnResumeAsync().ConfigureAwait(true);

                    Timeline timeline = viewModel.GetTimeline();
                    mTimeline.Children.Add(timeline);

                    // A pane without a chart contributes zero to the longest duration.
                    TimeSpan time = viewModel.LineChart?.GetDuration() ?? TimeSpan.Zero;
                    if (time > mDuration)
                    {
                        mDuration = time;
                    }
                }
                // Builds the clock at zero before the markers are set, so the initial loop applies
                // to the new clock.
                refreshClock(TimeSpan.Zero);

                InitializeMarkersForAnalysis();
            }
        }

        /// <inheritdoc cref="INavigationListener.OnSuspendAsync"/>
        public override async Task OnSuspendAsync()
        {
            using (await SimpleIoc.Default.GetInstance<StateManager>().EnterBusyModeAsync().ConfigureAwait(true))
            {
                // Suspends each pane, then pauses and releases the clock and drops the timeline,
                // so the next resume rebuilds both. The compare selection in TestModel is reset
                // last.
                foreach (TestDetailViewModel viewModel in mDetailViewModels)
                {
                    await viewModel.OnSuspendAsync().ConfigureAwait(true);
                }

                if (mClock != null)
                {
                    mClock.Pause();
                    mClock = null;
                }

                mTimeline = null;

                SimpleIoc.Default.GetInstance<TestModel>().ResetCompareSelection();
            }
        }
        #endregion
    }
}
