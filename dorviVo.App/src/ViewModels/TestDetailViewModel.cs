/*
 * Backs the detail screen of one recorded walking test, shown alone or as the left or right side
 * of a comparison. The constructor picks the test from the shared TestModel by TestType.
 * OnResumeAsync copies the test's editable fields into bindable properties and builds a
 * LineChartViewModel from the test's pressure and acceleration files. It then builds one
 * ParallelTimeline that holds an animation over the sole timestamps and, when a video file exists,
 * a MediaTimeline shifted by an automatic and a manual offset. Balance, gait, stance/swing and
 * pressure figures are recomputed from the line chart when markers, the distance or the update
 * command change. Edits set CanSave, the save command writes them back, and the manual offset is
 * saved a second after the last slider move and again on suspend.
 */
#define NO_LOGGING
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using LiveCharts;
using dorviVo.App.Models;
using dorviVo.App.Utils;
using dorviVo.App.Utils.StateManager;
using dorviVo.App.ViewModels.Dialogs;
using dorviVo.App.Views.Controls;
using dorviVo.Base.FileOperator;
using dorviVo.Base.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Input;

namespace dorviVo.App.ViewModels
{
    /// <summary>
    /// Only one test is resolved, once, in the constructor, so a later change of the selected index
    /// in TestModel does not reach an existing instance. OnResumeAsync must run before anything
    /// that reads LineChart, because the balance and gait calculations dereference it without a
    /// null check.
    /// </summary>
    public sealed class TestDetailViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        ///     Timelin for both soles
        /// </summary>
        private ParallelTimeline mTimeline;

        /// <summary>
        ///     Animation on manage sole data which are playing in sync with the video
        /// </summary>
        private DoubleAnimation mSoleDataAnimation;

        /// <summary>
        ///     Animation on manage video which are playing in sync with the sole data
        /// </summary>
        private MediaTimeline mVideoTimeline;

        /// <summary>
        ///     Offset for video calculated from video start time and sole data start time
        /// </summary>
        private double mVideoOffsetAuto;

        /// <summary>
        ///     Offset for time correction, manual entered by user
        /// </summary>
        private double mVideoOffsetManual;

        /// <summary>
        ///     Scaling factor for manual offset: slider returns [-1;+1] which actually mean [-OffsetScalingMs;+OffsetScalingMs]
        /// </summary>
        public const double OffsetScalingMs = 10000.0;

        /// <summary>
        ///     Timer which will save manual offset 1 second after changes.
        /// </summary>
        private Timer mManualOffsetSaveTimer;

        /// <summary>
        /// Raised by SetClock with the media clock and animation clock found among the children of
        /// the clock group the view created from GetTimeline; either clock can be null when the
        /// group has none of that kind.
        /// </summary>
        public event EventHandler<ClockChangedEventArgs> ClockChanged;

        /// <summary>
        /// Raised when LineChart or StepChart is replaced and when any of the persisted visibility
        /// switches changes, so the view can redraw.
        /// </summary>
        public event EventHandler<EventArgs> UpdateGui;

        public event EventHandler<StepSelectedEventArgs> StepSelected;

        /// <summary>
        /// Raised only from applyOffsets, and only while a video is available; it carries the sole
        /// delay before and after the change, each the negated sum of automatic and manual offset.
        /// </summary>
        public event EventHandler<TimelineChangedEventArgs> TimelineChanged;

        /// <summary>
        /// Raised once per resume with the stored manual offset scaled back to the slider range,
        /// e.g. a stored 2500 ms is sent as 0.25.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs> ManualOffsetChanged;

        /// <summary>
        /// Single tests use their own side menu state, while both comparison sides (CompareLeft and
        /// every other value) share the comparison state, so toggling a menu on one comparison side
        /// shows on the other.
        /// </summary>
        public SideMenuStates SideMenuStates
        {
            get
            {
                switch (TestType)
                {
                    case TestType.SingleTest:
                        return SimpleIoc.Default.GetInstance<TestModel>().SideMenuStates;
                    default:
                        return SimpleIoc.Default.GetInstance<TestModel>().ComparisonSideMenuStates;
                }
            }
        }

        /// <summary>
        /// Null when the selected index in TestModel is out of range or the TestType has no index
        /// branch; OnResumeAsync then stops in its catch block, and saving does nothing.
        /// </summary>
        public TestBO Test { get; }
        public TestType TestType { get; }

        private string mComment;
        /// <summary>
        /// Every real change marks the test as unsaved; assigning the same text keeps CanSave as it
        /// is.
        /// </summary>
        public string Comment
        {
            get
            {
                return mComment;
            }
            set
            {
                if (mComment == value)
                {
                    return;
                }

                mComment = value;
                RaisePropertyChanged();
                CanSave = true;
            }
        }

        private int mRating = -1;
        /// <summary>
        /// Negative values are stored as 0, so a test with rating -1 shows the empty entry. The key
        /// must be 0 to 5, since Single needs exactly one match in Ratings. Setting SelectedRating
        /// here calls back into this setter, and the equality guard above ends that round trip.
        /// </summary>
        public int Rating
        {
            get
            {
                return mRating;
            }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                if (mRating == value)
                {
                    return;
                }

                mRating = value;
                RaisePropertyChanged();
                SelectedRating = Ratings.Single(kvp => kvp.Key == value);
                CanSave = true;
            }
        }

        private Dictionary<int, string> mRatings;
        /// <summary>
        /// Filled once by the constructor with keys 0 to 5; key 0 has an empty label so "no rating"
        /// shows as a blank choice.
        /// </summary>
        public Dictionary<int, string> Ratings
        {
            get
            {
                return mRatings;
            }
            private set
            {
                if (mRatings == value)
                {
                    return;
                }

                mRatings = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Starts at key -1, which matches no entry in Ratings, so the first assignment of a real
        /// rating always passes the guard below.
        /// </summary>
        private KeyValuePair<int, string> mSelectedRating = new KeyValuePair<int, String>(-1, "");
        /// <summary>
        /// Only keys are compared, so a pair with the same key but another label is ignored.
        /// Setting a new pair forwards its key to Rating, which marks the test unsaved.
        /// </summary>
        public KeyValuePair<int, string> SelectedRating
        {
            get
            {
                return mSelectedRating;
            }
            set
            {
                if (mSelectedRating.Key == value.Key)
                {
                    return;
                }

                mSelectedRating = value;
                RaisePropertyChanged();
                Rating = value.Key;
            }
        }

        private bool mIsVideoAvailable;
        /// <summary>
        /// Set in OnResumeAsync from whether the video file exists; it decides whether a
        /// MediaTimeline joins the timeline and whether applyOffsets touches it.
        /// </summary>
        public bool IsVideoAvailable
        {
            get
            {
                return mIsVideoAvailable;
            }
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

        private string mVideoPath;
        /// <summary>
        /// Filled from the file operator during resume; used as the media source only when the file
        /// exists.
        /// </summary>
        public string VideoPath
        {
            get
            {
                return mVideoPath;
            }
            set
            {
                if (mVideoPath == value)
                {
                    return;
                }

                mVideoPath = value;
                RaisePropertyChanged();
            }
        }

        private LineChartViewModel mLineChart;
        /// <summary>
        /// Source of every computed figure on this screen. It is built in OnResumeAsync and cleared
        /// in OnSuspendAsync; each replacement notifies the view twice, through PropertyChanged and
        /// UpdateGui.
        /// </summary>
        public LineChartViewModel LineChart
        {
            get
            {
                return mLineChart;
            }
            set
            {
                if (mLineChart == value)
                {
                    return;
                }

                mLineChart = value;
                RaisePropertyChanged();
                UpdateGui?.Invoke(this, new EventArgs());
            }
        }

        private StepChartViewModel mStepChart;
        /// <summary>
        /// Assigned from outside this class; EnableSelectStep forwards to it when present, and
        /// OnSuspendAsync suspends and clears it.
        /// </summary>
        public StepChartViewModel StepChart
        {
            get
            {
                return mStepChart;
            }
            set
            {
                if (mStepChart == value)
                {
                    return;
                }

                mStepChart = value;
                RaisePropertyChanged();
                UpdateGui?.Invoke(this, new EventArgs());
            }
        }

        private bool mIsVideoPlaying = false;
        public bool IsVideoPlaying
        {
            get
            {
                return mIsVideoPlaying;
            }
            set
            {
                if (mIsVideoPlaying == value) return;
                mIsVideoPlaying = value;
                RaisePropertyChanged();
            }
        }

        private ObservableCollection<Line> mLeftCenterOfPressureLines;
        /// <summary>
        /// Bindable collection for the view; not filled by this class.
        /// </summary>
        public ObservableCollection<Line> LeftCenterOfPressureLines
        {
            get
            {
                return mLeftCenterOfPressureLines;
            }
            set
            {
                if (mLeftCenterOfPressureLines == value) return;
                mLeftCenterOfPressureLines = value;
                RaisePropertyChanged();
            }
        }

        private ObservableCollection<Line> mRightCenterOfPressureLines;
        public ObservableCollection<Line> RightCenterOfPressureLines
        {
            get
            {
                return mRightCenterOfPressureLines;
            }
            set
            {
                if (mRightCenterOfPressureLines == value) return;
                mRightCenterOfPressureLines = value;
                RaisePropertyChanged();
            }
        }

        private double mLeftFrontProgressBarValue;
        /// <summary>
        /// Percent of the left sole's load on the front, from UpdateBalanceValues; with a ratio of
        /// 0.63 the front shows 63 and the back 37.
        /// </summary>
        public double LeftFrontProgressBarValue
        {
            get
            {
                return mLeftFrontProgressBarValue;
            }
            set
            {
                if (mLeftFrontProgressBarValue == value) return;
                mLeftFrontProgressBarValue = value;
                RaisePropertyChanged();
            }
        }

        private double mLeftBackProgressBarValue;
        public double LeftBackProgressBarValue
        {
            get
            {
                return mLeftBackProgressBarValue;
            }
            set
            {
                if (mLeftBackProgressBarValue == value) return;
                mLeftBackProgressBarValue = value;
                RaisePropertyChanged();
            }
        }

        private double mRightFrontProgressBarValue;
        public double RightFrontProgressBarValue
        {
            get
            {
                return mRightFrontProgressBarValue;
            }
            set
            {
                if (mRightFrontProgressBarValue == value) return;
                mRightFrontProgressBarValue = value;
                RaisePropertyChanged();
            }
        }

        private double mRightBackProgressBarValue;
        public double RightBackProgressBarValue
        {
            get
            {
                return mRightBackProgressBarValue;
            }
            set
            {
                if (mRightBackProgressBarValue == value) return;
                mRightBackProgressBarValue = value;
                RaisePropertyChanged();
            }
        }

        private double mLeftBalanceValue;
        /// <summary>
        /// Rounded percent from the line chart's current left balance; the right value is derived
        /// from this rounded number so the pair adds to 100.
        /// </summary>
        public double LeftBalanceValue
        {
            get
            {
                return mLeftBalanceValue;
            }
            set
            {
                if (mLeftBalanceValue == value) return;
                mLeftBalanceValue = value;
                RaisePropertyChanged();
            }
        }

        private double mRightBalanceValue;
        public double RightBalanceValue
        {
            get
            {
                return mRightBalanceValue;
            }
            set
            {
                if (mRightBalanceValue == value) return;
                mRightBalanceValue = value;
                RaisePropertyChanged();
            }
        }

        TimeSpan mGaitCycleDuration;
        /// <summary>
        /// Copied unchanged from the gait cycle data of the current marker range.
        /// </summary>
        public TimeSpan GaitCycleDuration
        {
            get
            {
                return mGaitCycleDuration;
            }
            set
            {
                if (mGaitCycleDuration == value) return;
                mGaitCycleDuration = value;
                RaisePropertyChanged();
            }
        }

        private double mCadence;
        public double Cadence
        {
            get
            {
                return mCadence;
            }
            set
            {
                if (mCadence == value) return;
                mCadence = value;
                RaisePropertyChanged();
            }
        }

        private TimeSpan mDoubleSupportDuration;
        public TimeSpan DoubleSupportDuration
        {
            get
            {
                return mDoubleSupportDuration;
            }
            set
            {
                if (mDoubleSupportDuration == value) return;
                mDoubleSupportDuration = value;
                RaisePropertyChanged();
            }
        }

        private int mDoubleSupportPercentage;
        /// <summary>
        /// Whole percent of the gait cycle spent on both feet, e.g. a ratio of 0.234 gives 23; a
        /// NaN ratio gives 0.
        /// </summary>
        public int DoubleSupportPercentage
        {
            get
            {
                return mDoubleSupportPercentage;
            }
            set
            {
                if (mDoubleSupportPercentage == value) return;
                mDoubleSupportPercentage = value;
                RaisePropertyChanged();
            }
        }

        private double mSymmetry;
        /// <summary>
        /// Raw symmetry from the gait data; LeftSymmetry and RightSymmetry map it from [-1;+1] to
        /// shares that add to 100.
        /// </summary>
        public double Symmetry
        {
            get
            {
                return mSymmetry;
            }
            set
            {
                if (mSymmetry == value) return;
                mSymmetry = value;
                RaisePropertyChanged();
            }
        }

        private double mLeftSymmetry;
        public double LeftSymmetry
        {
            get
            {
                return mLeftSymmetry;
            }
            set
            {
                if (mLeftSymmetry == value) return;
                mLeftSymmetry = value;
                RaisePropertyChanged();
            }
        }

        private double mRightSymmetry;
        public double RightSymmetry
        {
            get
            {
                return mRightSymmetry;
            }
            set
            {
                if (mRightSymmetry == value) return;
                mRightSymmetry = value;
                RaisePropertyChanged();
            }
        }

        private double mEstStepLength;
        /// <summary>
        /// Receives the stride length from the gait data, the same value as Stride.
        /// </summary>
        public double EstStepLength
        {
            get
            {
                return mEstStepLength;
            }
            set
            {
                if (mEstStepLength == value) return;
                mEstStepLength = value;
                RaisePropertyChanged();
            }
        }

        private double mLeftStanceWidth = 0;
        /// <summary>
        /// Width in view units of the left stance bar, scaled so the longer of the two rows fills
        /// MaxGaitCycleInfoWidth.
        /// </summary>
        public double LeftStanceWidth
        {
            get
            {
                return mLeftStanceWidth;
            }
            set
            {
                if (mLeftStanceWidth == value) return;
                mLeftStanceWidth = value;
                RaisePropertyChanged();
            }
        }

        private double mRightStanceWidth = 0;
        public double RightStanceWidth
        {
            get
            {
                return mRightStanceWidth;
            }
            set
            {
                if (mRightStanceWidth == value) return;
                mRightStanceWidth = value;
                RaisePropertyChanged();
            }
        }

        private double mLeftSwingWidth = 0;
        public double LeftSwingWidth
        {
            get
            {
                return mLeftSwingWidth;
            }
            set
            {
                if (mLeftSwingWidth == value) return;
                mLeftSwingWidth = value;
                RaisePropertyChanged();
            }
        }

        private double mRightSwingWidth = 0;
        public double RightSwingWidth
        {
            get
            {
                return mRightSwingWidth;
            }
            set
            {
                if (mRightSwingWidth == value) return;
                mRightSwingWidth = value;
                RaisePropertyChanged();
            }
        }

        private TimeSpan mLeftSwingDuration = TimeSpan.Zero;
        public TimeSpan LeftSwingDuration
        {
            get
            {
                return mLeftSwingDuration;
            }
            set
            {
                if (mLeftSwingDuration == value) return;
                mLeftSwingDuration = value;
                RaisePropertyChanged();
            }
        }

        private TimeSpan mRightSwingDuration = TimeSpan.Zero;
        public TimeSpan RightSwingDuration
        {
            get
            {
                return mRightSwingDuration;
            }
            set
            {
                if (mRightSwingDuration == value) return;
                mRightSwingDuration = value;
                RaisePropertyChanged();
            }
        }
        private int mLeftSwingPercentage;
        /// <summary>
        /// Whole percent of the left gait cycle in swing; a NaN ratio gives 0.
        /// </summary>
        public int LeftSwingPercentage
        {
            get
            {
                return mLeftSwingPercentage;
            }
            set
            {
                if (mLeftSwingPercentage == value) return;
                mLeftSwingPercentage = value;
                RaisePropertyChanged();
            }
        }

        private int mRightSwingPercentage;
        public int RightSwingPercentage
        {
            get
            {
                return mRightSwingPercentage;
            }
            set
            {
                if (mRightSwingPercentage == value) return;
                mRightSwingPercentage = value;
                RaisePropertyChanged();
            }
        }

        private TimeSpan mLeftStanceDuration = TimeSpan.Zero;
        public TimeSpan LeftStanceDuration
        {
            get
            {
                return mLeftStanceDuration;
            }
            set
            {
                if (mLeftStanceDuration == value) return;
                mLeftStanceDuration = value;
                RaisePropertyChanged();
            }
        }

        private TimeSpan mRightStanceDuration = TimeSpan.Zero;
        public TimeSpan RightStanceDuration
        {
            get
            {
                return mRightStanceDuration;
            }
            set
            {
                if (mRightStanceDuration == value) return;
                mRightStanceDuration = value;
                RaisePropertyChanged();
            }
        }

        private int mLeftStancePercentage;
        public int LeftStancePercentage
        {
            get
            {
                return mLeftStancePercentage;
            }
            set
            {
                if (mLeftStancePercentage == value) return;
                mLeftStancePercentage = value;
                RaisePropertyChanged();
            }
        }

        private int mRightStancePercentage;
        public int RightStancePercentage
        {
            get
            {
                return mRightStancePercentage;
            }
            set
            {
                if (mRightStancePercentage == value) return;
                mRightStancePercentage = value;
                RaisePropertyChanged();
            }
        }

        private Thickness mRightStanceSwingStartPosition;

        /// <summary>
        /// Left margin that moves the right stance/swing row by the late time on the left side,
        /// turned into view units.
        /// </summary>
        public Thickness RightStanceSwingStartPosition
        {
            get { return mRightStanceSwingStartPosition; }
            set
            {
                if (mRightStanceSwingStartPosition == value) return;
                mRightStanceSwingStartPosition = value;
                RaisePropertyChanged();
            }
        }

        private Thickness mLeftStanceSwingStartPosition;

        /// <summary>
        /// Left margin that moves the left stance/swing row by the late time on the right side,
        /// turned into view units.
        /// </summary>
        public Thickness LeftStanceSwingStartPosition
        {
            get { return mLeftStanceSwingStartPosition; }
            set
            {
                if (mLeftStanceSwingStartPosition == value) return;
                mLeftStanceSwingStartPosition = value;
                RaisePropertyChanged();
            }
        }

        private bool mCanSave;
        /// <summary>
        /// Turned on by edits to Comment, Rating, Length and AidesUsed, and turned off after resume
        /// has loaded the fields and after a save that TestModel reports as successful.
        /// </summary>
        public bool CanSave
        {
            get
            {
                return mCanSave;
            }
            set
            {
                if (mCanSave == value)
                {
                    return;
                }

                mCanSave = value;
                RaisePropertyChanged();
            }
        }

        private double mTestDistance;

        /// <summary>
        /// Private and raises no notification; a new value is pushed into the line chart and the
        /// gait figures are recomputed. While LineChart is null only the number is kept, which is
        /// how resume stores it before building the chart.
        /// </summary>
        private double TestDistance
        {
            get
            {
                return mTestDistance;
            }
            set
            {
                if (value != mTestDistance)
                {
                    mTestDistance = value;
                    if (mLineChart != null)
                    {
                        mLineChart.UpdateTestDistance(mTestDistance);
                        UpdateGaitCycleValues();
                    }
                }
            }
        }

        private string mLength;
        /// <summary>
        /// Raw text of the distance field; it is checked only when saving, so any text can be typed
        /// and bound.
        /// </summary>
        public string Length
        {
            get
            {
                return mLength;
            }
            set
            {
                if (value == mLength)
                {
                    return;
                }
                mLength = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsLengthSet));
                CanSave = true;
            }
        }

        /// <summary>
        /// Whitespace-only text counts as not set.
        /// </summary>
        public bool IsLengthSet => !string.IsNullOrWhiteSpace(Length);

        private double mLeftMarker = -1;
        /// <summary>
        /// Starts at -1 before any marker is placed. Each change recalculates the gait figures for
        /// the new marker range, so LineChart must already exist.
        /// </summary>
        public double LeftMarker
        {
            get
            {
                return mLeftMarker;
            }
            set
            {
                if (value == mLeftMarker)
                {
                    return;
                }

                mLeftMarker = value;
                RaisePropertyChanged();

                UpdateGaitCycleValues();
            }
        }

        private double mRightMarker = -1;
        /// <summary>
        /// Same as LeftMarker for the right edge of the analysed range.
        /// </summary>
        public double RightMarker
        {
            get
            {
                return mRightMarker;
            }
            set
            {
                if (value == mRightMarker)
                {
                    return;
                }

                mRightMarker = value;
                RaisePropertyChanged();
                UpdateGaitCycleValues();
            }
        }

        private bool mEnableSelectStep = true;

        /// <summary>
        /// Raises no PropertyChanged; a new value goes straight to the current StepChart, and a
        /// StepChart assigned later is not sent the stored value from here.
        /// </summary>
        public bool EnableSelectStep
        {
            get
            {
                return mEnableSelectStep;
            }
            set
            {
                if (value == mEnableSelectStep)
                {
                    return;
                }

                mEnableSelectStep = value;
                StepChart?.SetStepSelectEnable(mEnableSelectStep);
            }
        }

        private double mTestDuration;
        /// <summary>
        /// In seconds: UpdateGaitCycleValues divides the millisecond duration of the gait data by
        /// 1000.
        /// </summary>
        public double TestDuration
        {
            get
            {
                return mTestDuration;
            }
            set
            {
                if (mTestDuration == value) return;
                mTestDuration = value;
                RaisePropertyChanged();
            }
        }

        private uint mSteps;
        /// <summary>
        /// Number of strides reported by the gait data.
        /// </summary>
        public uint Steps
        {
            get
            {
                return mSteps;
            }
            set
            {
                if (mSteps == value) return;
                mSteps = value;
                RaisePropertyChanged();
            }
        }

        private double mStride;
        public double Stride
        {
            get
            {
                return mStride;
            }
            set
            {
                if (mStride == value) return;
                mStride = value;
                RaisePropertyChanged();
            }
        }

        private double mSpeed;
        public double Speed
        {
            get
            {
                return mSpeed;
            }
            set
            {
                if (mSpeed == value) return;
                mSpeed = value;
                RaisePropertyChanged();
            }
        }

        private object mRegularity;
        /// <summary>
        /// Typed as object; UpdateGaitCycleValues stores 200 divided by the absolute gait cycle
        /// deviation here.
        /// </summary>
        public object Regularity
        {
            get
            {
                return mRegularity;
            }
            set
            {
                if (mRegularity == value) return;
                mRegularity = value;
                RaisePropertyChanged();
            }
        }

        private string mMeanSDOutputText;
        /// <summary>
        /// Multi-line text listing the deviations of the gait data, rebuilt on each gait update.
        /// </summary>
        public string MeanSDOutputText
        {
            get
            {
                return mMeanSDOutputText;
            }
            set
            {
                if (mMeanSDOutputText == value) return;
                mMeanSDOutputText = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Always collapsed, so the deviation text has no visible panel from this property.
        /// </summary>
        public Visibility SidebarInfoInternalMeanSDVisibility => Visibility.Collapsed;

        /// <summary>
        /// Re-evaluated on each read through the IoC container; visible for every app variant
        /// except the two listed.
        /// </summary>
        public Visibility SidebarInfoBasicDataVisibility => SimpleIoc.Default.GetInstance<IAppVariant>().IsNotAppVariantAny(AppVariantType.Cymeno, AppVariantType.Master)
            ? Visibility.Visible
            : Visibility.Collapsed;

        public Visibility SidebarInfoQualityOfMovementVisibility => SimpleIoc.Default.GetInstance<IAppVariant>().IsNotAppVariantAny(AppVariantType.Cymeno, AppVariantType.Master)
            ? Visibility.Visible
            : Visibility.Collapsed;

        public Visibility SidebarInfoStanceSwingPhasesVisibility => SimpleIoc.Default.GetInstance<IAppVariant>().IsNotAppVariantAny(AppVariantType.Cymeno, AppVariantType.Master)
            ? Visibility.Visible
            : Visibility.Collapsed;

        public Visibility SidebarInfoPressureDistributionVisibility => SimpleIoc.Default.GetInstance<IAppVariant>().IsNotAppVariantAny(AppVariantType.Cymeno, AppVariantType.Master)
            ? Visibility.Visible
            : Visibility.Collapsed;

        public Visibility SidebarInfoSettingAidesVisibility => SimpleIoc.Default.GetInstance<IAppVariant>().IsNotAppVariantAny(AppVariantType.Cymeno, AppVariantType.Master)
            ? Visibility.Visible
            : Visibility.Collapsed;

        /// <summary>
        /// The inverse test of the other sidebar switches: duration shows only for the two listed
        /// variants.
        /// </summary>
        public Visibility SidebarInfoDurationAsAdditionalInfoVisibility => SimpleIoc.Default.GetInstance<IAppVariant>().IsAppVariantAny(AppVariantType.Cymeno, AppVariantType.Master)
            ? Visibility.Visible
            : Visibility.Collapsed;

        public Visibility SidebarInfoCOPLineSettingVisibility => SimpleIoc.Default.GetInstance<IAppVariant>().IsNotAppVariantAny(AppVariantType.Cymeno, AppVariantType.Master)
            ? Visibility.Visible
            : Visibility.Collapsed;

        public Visibility SidebarInfoCyclogramSettingVisibility => SimpleIoc.Default.GetInstance<IAppVariant>().IsNotAppVariantAny(AppVariantType.Cymeno, AppVariantType.Master)
            ? Visibility.Visible
            : Visibility.Collapsed;

        // Initialize settings from User Settings, to keep selection across restarts
        private bool mIsLeftCOPVisible = Properties.Settings.Default.IsLeftCOPVisible;
        /// <summary>
        /// Each change is written to the user settings and saved at once, so it survives restarts
        /// and is read by instances built later; an instance that already exists keeps the value it
        /// loaded when it was created.
        /// </summary>
        public bool IsLeftCOPVisible
        {
            get
            {
                return mIsLeftCOPVisible;
            }
            set
            {
                if (mIsLeftCOPVisible == value) return;
                mIsLeftCOPVisible = value;
                Properties.Settings.Default.IsLeftCOPVisible = value; // Save settings
                Properties.Settings.Default.Save();
                RaisePropertyChanged();

                UpdateGui?.Invoke(this, new EventArgs());
            }
        }

        private bool mIsRightCOPVisible = Properties.Settings.Default.IsRightCOPVisible;
        /// <summary>
        /// Same persistence as IsLeftCOPVisible, for the right sole.
        /// </summary>
        public bool IsRightCOPVisible
        {
            get
            {
                return mIsRightCOPVisible;
            }
            set
            {
                if (mIsRightCOPVisible == value) return;
                mIsRightCOPVisible = value;
                Properties.Settings.Default.IsRightCOPVisible = value; // Save settings
                Properties.Settings.Default.Save();
                RaisePropertyChanged();

                UpdateGui?.Invoke(this, new EventArgs());
            }
        }

        private bool mIsCenterCOPVisible = Properties.Settings.Default.IsCenterCOPVisible;
        /// <summary>
        /// Same persistence as IsLeftCOPVisible, for the combined centre of pressure.
        /// </summary>
        public bool IsCenterCOPVisible
        {
            get
            {
                return mIsCenterCOPVisible;
            }
            set
            {
                if (mIsCenterCOPVisible == value) return;
                mIsCenterCOPVisible = value;
                Properties.Settings.Default.IsCenterCOPVisible = value; // Save settings
                Properties.Settings.Default.Save();
                RaisePropertyChanged();

                UpdateGui?.Invoke(this, new EventArgs());
            }
        }

        private bool mIsLeftCOPLineVisible = Properties.Settings.Default.IsLeftCOPLineVisible;
        /// <summary>
        /// Same persistence as IsLeftCOPVisible, for the left pressure line.
        /// </summary>
        public bool IsLeftCOPLineVisible
        {
            get
            {
                return mIsLeftCOPLineVisible;
            }
            set
            {
                if (mIsLeftCOPLineVisible == value) return;
                mIsLeftCOPLineVisible = value;
                Properties.Settings.Default.IsLeftCOPLineVisible = value; // Save settings
                Properties.Settings.Default.Save();
                RaisePropertyChanged();

                UpdateGui?.Invoke(this, new EventArgs());
            }
        }

        private bool mIsRightCOPLineVisible = Properties.Settings.Default.IsRightCOPLineVisible;
        public bool IsRightCOPLineVisible
        {
            get
            {
                return mIsRightCOPLineVisible;
            }
            set
            {
                if (mIsRightCOPLineVisible == value) return;
                mIsRightCOPLineVisible = value;
                Properties.Settings.Default.IsRightCOPLineVisible = value; // Save settings
                Properties.Settings.Default.Save();
                RaisePropertyChanged();

                UpdateGui?.Invoke(this, new EventArgs());
            }
        }

        private bool mIsCyclogramVisible = Properties.Settings.Default.IsCyclogramVisible;
        /// <summary>
        /// Same persistence as IsLeftCOPVisible, for the cyclogram.
        /// </summary>
        public bool IsCyclogramVisible
        {
            get
            {
                return mIsCyclogramVisible;
            }
            set
            {
                if (mIsCyclogramVisible == value) return;
                mIsCyclogramVisible = value;
                Properties.Settings.Default.IsCyclogramVisible = value; // Save settings
                Properties.Settings.Default.Save();
                RaisePropertyChanged();

                UpdateGui?.Invoke(this, new EventArgs());
            }
        }

        private uint mOverallPressureLeft;
        /// <summary>
        /// Left share of total pressure in whole percent, from RatioToPercentMinus; it and
        /// OverallPressureRight come from one symmetry value and add to about 100.
        /// </summary>
        public uint OverallPressureLeft
        {
            get
            {
                return mOverallPressureLeft;
            }
            set
            {
                if (mOverallPressureLeft == value) return;
                mOverallPressureLeft = value;
                RaisePropertyChanged();
            }
        }

        private uint mOverallPressureRight;
        public uint OverallPressureRight
        {
            get
            {
                return mOverallPressureRight;
            }
            set
            {
                if (mOverallPressureRight == value) return;
                mOverallPressureRight = value;
                RaisePropertyChanged();
            }
        }

        private uint mPressureLeftForefoot;
        /// <summary>
        /// Set to 0 when the left side carries no share of the total, otherwise from the front/back
        /// symmetry of the left sole.
        /// </summary>
        public uint PressureLeftForefoot
        {
            get
            {
                return mPressureLeftForefoot;
            }
            set
            {
                if (mPressureLeftForefoot == value) return;
                mPressureLeftForefoot = value;
                RaisePropertyChanged();
            }
        }

        private uint mPressureLeftHindfoot;
        public uint PressureLeftHindfoot
        {
            get
            {
                return mPressureLeftHindfoot;
            }
            set
            {
                if (mPressureLeftHindfoot == value) return;
                mPressureLeftHindfoot = value;
                RaisePropertyChanged();
            }
        }

        private uint mPressureLeftMedial;
        public uint PressureLeftMedial
        {
            get
            {
                return mPressureLeftMedial;
            }
            set
            {
                if (mPressureLeftMedial == value) return;
                mPressureLeftMedial = value;
                RaisePropertyChanged();
            }
        }

        private uint mPressureLeftLateral;
        public uint PressureLeftLateral
        {
            get
            {
                return mPressureLeftLateral;
            }
            set
            {
                if (mPressureLeftLateral == value) return;
                mPressureLeftLateral = value;
                RaisePropertyChanged();
            }
        }

        private uint mPressureRightForefoot;
        public uint PressureRightForefoot
        {
            get
            {
                return mPressureRightForefoot;
            }
            set
            {
                if (mPressureRightForefoot == value) return;
                mPressureRightForefoot = value;
                RaisePropertyChanged();
            }
        }

        private uint mPressureRightHindfoot;
        public uint PressureRightHindfoot
        {
            get
            {
                return mPressureRightHindfoot;
            }
            set
            {
                if (mPressureRightHindfoot == value) return;
                mPressureRightHindfoot = value;
                RaisePropertyChanged();
            }
        }

        private uint mPressureRightMedial;
        public uint PressureRightMedial
        {
            get
            {
                return mPressureRightMedial;
            }
            set
            {
                if (mPressureRightMedial == value) return;
                mPressureRightMedial = value;
                RaisePropertyChanged();
            }
        }

        private uint mPressureRightLateral;
        public uint PressureRightLateral
        {
            get
            {
                return mPressureRightLateral;
            }
            set
            {
                if (mPressureRightLateral == value) return;
                mPressureRightLateral = value;
                RaisePropertyChanged();
            }
        }
        private KeyValuePair<string, Aides> mAidesUsed;
        /// <summary>
        /// The guard needs a non-null current key, so the first assignment after construction
        /// always goes through. A pair is the same only when both the enum value and the label,
        /// compared with invariant culture rules, match.
        /// </summary>
        public KeyValuePair<string, Aides> AidesUsed
        {
            get
            {
                return mAidesUsed;
            }
            set
            {
                if (mAidesUsed.Key != null
                    && mAidesUsed.Value == value.Value
                    && mAidesUsed.Key.Equals(value.Key, StringComparison.InvariantCulture))
                {
                    return;
                }

                mAidesUsed = value;
                CanSave = true;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Built anew on every read, keyed by the localized name of each Aides value. The localized
        /// names must differ from one another, since ToDictionary throws on a duplicate key.
        /// </summary>
        public Dictionary<string, Aides> AidesAvailable
        {
            get
            {
                return Enum.GetValues(typeof(Aides)).Cast<Aides>().ToDictionary(
                    e => e.ToLocalizedString(),
                    e => e);
            }
        }

        private double mMaxGaitCycleInfoWidth = 0;
        /// <summary>
        /// Set by the view to the space available for the stance/swing rows; all bar widths scale
        /// from it, and with 0 they are all 0.
        /// </summary>
        public double MaxGaitCycleInfoWidth
        {
            get
            {
                return mMaxGaitCycleInfoWidth;
            }
            set
            {
                if (mMaxGaitCycleInfoWidth == value) return;
                mMaxGaitCycleInfoWidth = value;
                RaisePropertyChanged();
            }
        }
        private ICommand mUpdateDataCommand;

        /// <summary>
        /// Refreshes both the balance and the gait figures from LineChart, which must exist when
        /// the command runs.
        /// </summary>
        public ICommand UpdateDataCommand
        {
            get
            {
                mUpdateDataCommand = mUpdateDataCommand ?? new RelayCommand(
                () =>
                {
                    UpdateBalanceValues();
                    UpdateGaitCycleValues();
                });
                return mUpdateDataCommand;
            }
        }

        private ICommand mSaveTestCommand;
        /// <summary>
        /// Validates the distance, copies the edited fields into the test, pushes the distance into
        /// the chart and saves through TestModel.
        /// </summary>
        public ICommand SaveTestCommand
        {
            get
            {
                mSaveTestCommand = mSaveTestCommand ?? new RelayCommand(
                () =>
                {
                    HandleExceptions(async () =>
                    {
                        // Validate the length / distance field
                        if (!ValidateDistanceField(out double length))
                        {
                            // Invalid input shows a dialog and ends the save; nothing is written
                            // and CanSave stays on.
                            StateManager stateManager = SimpleIoc.Default.GetInstance<StateManager>();
                            var dialog = new DialogViewModel(Properties.Resources.TestDetail_InvalidDistanceInput_Title, Properties.Resources.TestDetail_InvalidDistanceInput, Properties.Resources.Common_Ok);
                            await stateManager.ShowDialogAsync(dialog).ConfigureAwait(false);
                            return;
                        }
                        // Rewrites the field in invariant form, e.g. " 12.50 " becomes "12.5"; an
                        // empty field becomes "0". This can turn CanSave back on, and a successful
                        // save clears it again below.
                        Length = length.ToString(CultureInfo.InvariantCulture);

                        // Update distance
                        var test = Test;

                        // Without a test nothing is saved, though the field text has already been
                        // rewritten.
                        if (test == null)
                        {
                            return;
                        }

                        test.Comment = mComment;
                        test.Rating = mRating;
                        test.Distance = length;
                        test.Aides = AidesUsed.Value;
                        // Pushes the new distance into the line chart and recomputes the figures
                        // before the save, so they match what is stored.
                        updateTestDistance(test);

                        // CanSave is cleared only when TestModel reports success; on false it
                        // stays on so the user can try again.
                        if (await SimpleIoc.Default.GetInstance<TestModel>().UpdateAsync(test))
                        {
                            CanSave = false;
                        }
                    });
                });
                return mSaveTestCommand;
            }
        }

        private ICommand mOffsetChangedCommand;
        public ICommand OffsetChangedCommand
        {
            get
            {
                // The slider sends a value in [-1;+1], e.g. 0.25 becomes 2500 ms, which is applied
                // at once. Stop then Start restarts the one-shot timer, so the save happens one
                // second after the last move rather than on each step.
                mOffsetChangedCommand = mOffsetChangedCommand ?? new RelayCommand<double>(
                (newOffset) =>
                {
                    double offsetms = newOffset * OffsetScalingMs;
                    applyOffsets(offsetms);
                    mManualOffsetSaveTimer.Stop();
                    mManualOffsetSaveTimer.Start();

                });
                return mOffsetChangedCommand;
            }
        }

        /// <summary>
        /// Wait blocks the timer's thread until saveVideoOffset finishes; that method writes
        /// nothing when the test already holds the current manual offset.
        /// </summary>
        private void onManualOffsetSaveElapsed(Object sender, ElapsedEventArgs e)
        {
            // Called on not-UI thread! Save setting after 1 second
            saveVideoOffset().Wait();
        }

        private ICommand mCenterCOPVisibilityToggleCommand;

        public ICommand CenterCOPVisibilityToggleCommand
        {
            get
            {
                // One command instance is created on first read and reused.
                mCenterCOPVisibilityToggleCommand = mCenterCOPVisibilityToggleCommand ?? new RelayCommand(
                    () => IsCenterCOPVisible = !IsCenterCOPVisible);
                return mCenterCOPVisibilityToggleCommand;
            }
        }

        private ICommand mCOPLeftRightVisibilityToggleCommand;

        public ICommand COPLeftRightVisibilityToggleCommand
        {
            get
            {
                // Each side is flipped on its own, so a mixed state is swapped rather than
                // unified: left shown and right hidden becomes left hidden and right shown.
                mCOPLeftRightVisibilityToggleCommand = mCOPLeftRightVisibilityToggleCommand ?? new RelayCommand(
                    () =>
                    {
                        IsLeftCOPVisible = !IsLeftCOPVisible;
                        IsRightCOPVisible = !IsRightCOPVisible;
                    });
                return mCOPLeftRightVisibilityToggleCommand;
            }
        }

        private ICommand mCOPLineLeftRightVisibilityToggleCommand;

        public ICommand COPLineLeftRightVisibilityToggleCommand
        {
            get
            {
                // Same flip as the centre-of-pressure command, applied to the left and right
                // pressure lines.
                mCOPLineLeftRightVisibilityToggleCommand = mCOPLineLeftRightVisibilityToggleCommand ?? new RelayCommand(
                    () =>
                    {
                        IsLeftCOPLineVisible = !IsLeftCOPLineVisible;
                        IsRightCOPLineVisible = !IsRightCOPLineVisible;
                    });
                return mCOPLineLeftRightVisibilityToggleCommand;
            }
        }

        private ICommand mCyclogramVisibilityToggleCommand;

        public ICommand CyclogramVisibilityToggleCommand
        {
            get
            {
                // Each flip goes through IsCyclogramVisible, which saves the setting and notifies
                // the view.
                mCyclogramVisibilityToggleCommand = mCyclogramVisibilityToggleCommand ?? new RelayCommand(
                    () => IsCyclogramVisible = !IsCyclogramVisible);
                return mCyclogramVisibilityToggleCommand;
            }
        }
        #region Constructor
        /// <summary>
        /// TestType is set first because getTestBO reads it to choose the index.
        /// </summary>
        public TestDetailViewModel(TestType testType)
        {
            TestType = testType;

            // Keys 0 to 5; 0 maps to an empty label and the rest to their digits, e.g. 3 maps to
            // "3".
            Ratings = Enumerable.Range(0, 6).ToDictionary(i => i, i => i == 0 ? "" : i.ToString(CultureInfo.InvariantCulture));

            mManualOffsetSaveTimer = new Timer();
            // One-shot, so it fires once per restart in OffsetChangedCommand and not every second.
            mManualOffsetSaveTimer.AutoReset = false;
            mManualOffsetSaveTimer.Elapsed += onManualOffsetSaveElapsed;
            mManualOffsetSaveTimer.Interval = 1000;

            Test = getTestBO();
        }

        /// <summary>
        /// Reads the index that matches TestType from TestModel. A type with no branch keeps -1,
        /// and any index outside Tests gives null rather than an exception.
        /// </summary>
        private TestBO getTestBO()
        {
            var instance = SimpleIoc.Default.GetInstance<TestModel>();

            int index = -1;
            switch (TestType)
            {
                case TestType.SingleTest:
                    {
                        index = instance.SelectedTestIndex;
                        break;
                    }
                case TestType.CompareLeft:
                    {
                        index = instance.SelectedCompareIndexLeft;
                        break;
                    }
                case TestType.CompareRight:
                    {
                        index = instance.SelectedCompareIndexRight;
                        break;
                    }
            }

            if (index >= 0 && index < instance.Tests.Count)
            {
                return instance.Tests[index];
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Whitespace-only text is valid and means 0. Otherwise the text may hold at most one '.'
        /// and is parsed with invariant culture, allowing only a decimal point and surrounding
        /// spaces. So "12.5" gives 12.5, while "1.2.3", "-3", "1,5" and "1e3" are rejected.
        /// </summary>
        private bool ValidateDistanceField(out double length)
        {
            string distanceValue = Length;

            length = 0;
            // Empty input is valid, but will be interpreted as 0.
            if (string.IsNullOrWhiteSpace(distanceValue))
            {
                length = 0;
                return true;
            }

            // Count the decimal separators
            char decimalSeparator = NumberFormatInfo.InvariantInfo.NumberDecimalSeparator[0];
            int dotCount = 0;
            // The loop stops as soon as a second separator is seen, which is enough to reject the
            // text.
            for (int i = 0; i < distanceValue.Length && dotCount < 2; i++)
            {
                if (distanceValue[i] == decimalSeparator)
                    dotCount++;
            }

            // Valid only when there is at most one separator and the parse succeeds; a failed
            // parse leaves length at 0.
            return !(dotCount > 1 || !double.TryParse(distanceValue,
                NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite,
                CultureInfo.InvariantCulture, out length));
        }

        /// <summary>
        /// Turns the front/back ratio of each sole into two whole percentages, e.g. 0.63 gives 63
        /// front and 37 back. It then rounds the left balance, e.g. 58.4 gives 58, and the right
        /// gets 42.
        /// </summary>
        private void UpdateBalanceValues()
        {
            double left = LineChart.GetLeftBalanceData().FrontBackRatio;
            LeftFrontProgressBarValue = Math.Round(left * 100);
            LeftBackProgressBarValue = Math.Round(100 - left * 100);

            double right = LineChart.GetRightBalanceData().FrontBackRatio;
            RightFrontProgressBarValue = Math.Round(right * 100);
            RightBackProgressBarValue = Math.Round(100 - right * 100);

            LeftBalanceValue = Math.Round(LineChart.GetCurrentLeftBalanceValue());
            RightBalanceValue = Math.Round(100 - LeftBalanceValue);
        }

        /// <summary>
        /// Return val or the given default when val is NaN.
        /// </summary>
        /// <param name="val">value to return</param>
        /// <param name="defaultVal">default to return when val is NaN</param>
        /// <returns>val or defaultVal</returns>
        double gcDouble(double val, double defaultVal = 0)
        {
            return double.IsNaN(val) ? defaultVal : val;
        }

        /// <summary>
        /// Maps a symmetry ratio in [-1;+1] to the share of the first side: -1 gives 100, 0 gives
        /// 50, 0.2 gives 40. A NaN ratio counts as 0 and gives 50.
        /// </summary>
        uint RatioToPercentMinus(double x)
        {
            return (uint)Math.Round((1 - (1 + gcDouble(x)) / 2) * 100);
        }

        /// <summary>
        /// Complement of RatioToPercentMinus: 0.2 gives 60, so the two results for one ratio add to
        /// 100 before rounding.
        /// </summary>
        uint RatioToPercentPlus(double x)
        {
            return (uint)Math.Round(((1 + gcDouble(x)) / 2) * 100);
        }

        /// <summary>
        /// Fetches the gait data for the current marker range from LineChart, copies it into the
        /// bound properties and lays out the two stance/swing rows. It then derives the pressure
        /// shares and rebuilds the deviation text. Called from the marker setters, TestDistance,
        /// the update command and resume.
        /// </summary>
        private void UpdateGaitCycleValues()
        {
            // Gait Cycle
            var gaitCycleData = LineChart.GetGaitCycleData(LeftMarker, RightMarker);

            GaitCycleDuration = gaitCycleData.GaitCycleDuration;
            Cadence = gaitCycleData.Cadence;
            DoubleSupportDuration = gaitCycleData.DoubleSupportDuration;
            // E.g. a ratio of 0.234 gives 23; NaN is treated as 0.
            DoubleSupportPercentage = (int)Math.Round(gcDouble(gaitCycleData.DoubleSupportPercentage) * 100);
            Symmetry = gaitCycleData.Symmetry;
            // E.g. symmetry 0.1 gives left 45 and right 55. Unlike the percentages above, a NaN
            // symmetry is not replaced here.
            LeftSymmetry = (1 - (1 + gaitCycleData.Symmetry) / 2) * 100;
            RightSymmetry = ((1 + gaitCycleData.Symmetry) / 2) * 100;

            /* When the stance phase on one side is longer than the air duration of the other side
            * plus the total double support duration, then the start of the swing phase of the other sensor will start at
            * a later time. */
            double lateDurRight = 0;
            // Late time of the left side: left contact minus right swing minus double support.
            // With 700, 400 and 200 ms it is 100 ms, and the right row starts that much later. A
            // negative result, e.g. -50, moves 50 ms to the left row instead.
            double lateDurLeft = gaitCycleData.GroundContactDurationLeft.TotalMilliseconds
                - gaitCycleData.AirDurationRight.TotalMilliseconds
                - gaitCycleData.DoubleSupportDuration.TotalMilliseconds;
            if (lateDurLeft < 0)
            {
                lateDurRight = -lateDurLeft;
                lateDurLeft = 0;
            }

            // Each row's length includes the shift given to that row, so the longer row, including
            // its shift, is the one that fills the full width.
            var leftDuration = gaitCycleData.AirDurationLeft.TotalMilliseconds + gaitCycleData.GroundContactDurationLeft.TotalMilliseconds + lateDurRight;
            var rightDuration = gaitCycleData.AirDurationRight.TotalMilliseconds + gaitCycleData.GroundContactDurationRight.TotalMilliseconds + lateDurLeft;
            double max = Math.Max(leftDuration, rightDuration);

            // Left stance swing phase
            LeftStanceWidth = MaxGaitCycleInfoWidth * (gaitCycleData.GroundContactDurationLeft.TotalMilliseconds / max);
            LeftSwingWidth = MaxGaitCycleInfoWidth * (gaitCycleData.AirDurationLeft.TotalMilliseconds / max);
            LeftSwingDuration = gaitCycleData.AirDurationLeft;
            LeftSwingPercentage = (int)Math.Round(gcDouble(gaitCycleData.AirPercentageLeft) * 100);
            LeftStanceDuration = gaitCycleData.GroundContactDurationLeft;
            LeftStancePercentage = (int)Math.Round(gcDouble(gaitCycleData.GroundContactPercentageLeft) * 100);

            // Right stance swing phase
            RightStanceWidth = MaxGaitCycleInfoWidth * (gaitCycleData.GroundContactDurationRight.TotalMilliseconds / max);
            RightSwingWidth = MaxGaitCycleInfoWidth * (gaitCycleData.AirDurationRight.TotalMilliseconds / max);

            // With both rows at zero duration, max is 0 and 0/0 gives NaN; those margins then fall
            // back to 0.
            double lateSwingStart = MaxGaitCycleInfoWidth * (lateDurRight / max);
            double lateStanceStart = MaxGaitCycleInfoWidth * (lateDurLeft / max);
            if (double.IsNaN(lateSwingStart))
            {
                lateSwingStart = 0;
            }
            if (double.IsNaN(lateStanceStart))
            {
                lateStanceStart = 0;
            }

            // The left row is shifted by the right side's late time and the right row by the left
            // side's late time.
            LeftStanceSwingStartPosition = new Thickness(lateSwingStart, 0, 0, 0);
            RightStanceSwingStartPosition = new Thickness(lateStanceStart, 0, 0, 0);

            RightSwingDuration = gaitCycleData.AirDurationRight;
            RightSwingPercentage = (int)Math.Round(gcDouble(gaitCycleData.AirPercentageRight) * 100);
            RightStanceDuration = gaitCycleData.GroundContactDurationRight;
            RightStancePercentage = (int)Math.Round(gcDouble(gaitCycleData.GroundContactPercentageRight) * 100);
            // Base Data
            EstStepLength = gaitCycleData.StrideLength;
            // Converts the millisecond duration of the gait data to seconds.
            TestDuration = gaitCycleData.TestDuration / 1000;
            Steps = gaitCycleData.StrideCount;
            Stride = gaitCycleData.StrideLength;
            Speed = gaitCycleData.StrideSpeed;

            // Distribution of pressure

            // overall pressure calc
            OverallPressureLeft = RatioToPercentMinus(gaitCycleData.GroundPressureSymmetry);
            OverallPressureRight = RatioToPercentPlus(gaitCycleData.GroundPressureSymmetry);

            // forefoot left and hindfood left
            PressureLeftForefoot = (OverallPressureLeft != 0) ? RatioToPercentPlus(gaitCycleData.GroundPressureSymmetryBackFrontLeft) : 0;
            PressureRightForefoot = (OverallPressureRight != 0) ? RatioToPercentPlus(gaitCycleData.GroundPressureSymmetryBackFrontRight) : 0;
            PressureLeftHindfoot = (OverallPressureLeft != 0) ? RatioToPercentMinus(gaitCycleData.GroundPressureSymmetryBackFrontLeft) : 0;
            PressureRightHindfoot = (OverallPressureRight != 0) ? RatioToPercentMinus(gaitCycleData.GroundPressureSymmetryBackFrontRight) : 0;

            // medial and lateral left and right
            PressureLeftMedial = (OverallPressureLeft != 0) ? RatioToPercentMinus(gaitCycleData.GroundPressureSymmetryInsideOutsideLeft) : 0;
            PressureRightMedial = (OverallPressureRight != 0) ? RatioToPercentMinus(gaitCycleData.GroundPressureSymmetryInsideOutsideRight) : 0;
            PressureLeftLateral = (OverallPressureLeft != 0) ? RatioToPercentPlus(gaitCycleData.GroundPressureSymmetryInsideOutsideLeft) : 0;
            PressureRightLateral = (OverallPressureRight != 0) ? RatioToPercentPlus(gaitCycleData.GroundPressureSymmetryInsideOutsideRight) : 0;

            // Regularity
            Regularity = 200 / Math.Abs(gaitCycleData.MeanSDGaitCycleDurationBoth);

            // Appends the deviations of both soles, then the left only, then the right only, one
            // labelled line each, into the text bound to MeanSDOutputText.
            var sb = new StringBuilder();
            sb.AppendLine("Standard Deviations");
            sb.AppendLine("");

            sb.AppendLine("Both sensorsoles:");
            sb.AppendLine("");
            sb.AppendLine("Double support dur.: " + gaitCycleData.MeanSDDoubleSupportDuration);
            sb.AppendLine("Doub.Sup./gait cycle dur.: " + gaitCycleData.MeanSDDoubleSupportRatio);
            sb.AppendLine("Pressure sym. (L/R): " + gaitCycleData.MeanSDGroundPressureSymmetryBoth);

            sb.AppendLine("");
            sb.AppendLine("Gait cycle dur.:   " + gaitCycleData.MeanSDGaitCycleDurationBoth);
            sb.AppendLine("Stance duration:   " + gaitCycleData.MeanSDGroundContactDurationBoth);
            sb.AppendLine("Swing duration:    " + gaitCycleData.MeanSDStrideAirDurationBoth);
            sb.AppendLine("Stance/swing dur.: " + gaitCycleData.MeanSDGroundAirRatioBoth);
            sb.AppendLine("Pressure Ant/Post: " + gaitCycleData.MeanSDGroundPressureSymmetryAnteroposteriorBoth);
            sb.AppendLine("Pressure Med/Lat:  " + gaitCycleData.MeanSDGroundPressureSymmetryMediolateralBoth);

            sb.AppendLine("");
            sb.AppendLine("Only left sensorsole:");
            sb.AppendLine("");
            sb.AppendLine("Gait cycle dur.:   " + gaitCycleData.MeanSDGaitCycleDurationLeft);
            sb.AppendLine("Stance duration:   " + gaitCycleData.MeanSDGroundContactDurationLeft);
            sb.AppendLine("Swing duration:    " + gaitCycleData.MeanSDStrideAirDurationLeft);
            sb.AppendLine("Stance/swing dur.: " + gaitCycleData.MeanSDGroundAirRatioLeft);
            sb.AppendLine("Pressure Ant/Post: " + gaitCycleData.MeanSDGroundPressureSymmetryAnteroposteriorLeft);
            sb.AppendLine("Pressure Med/Lat:  " + gaitCycleData.MeanSDGroundPressureSymmetryMediolateralLeft);

            sb.AppendLine("");
            sb.AppendLine("Only right sensorsole:");
            sb.AppendLine("");
            sb.AppendLine("Gait cycle dur.:   " + gaitCycleData.MeanSDGaitCycleDurationRight);
            sb.AppendLine("Stance duration:   " + gaitCycleData.MeanSDGroundContactDurationRight);
            sb.AppendLine("Swing duration:    " + gaitCycleData.MeanSDStrideAirDurationRight);
            sb.AppendLine("Stance/swing dur.: " + gaitCycleData.MeanSDGroundAirRatioRight);
            sb.AppendLine("Pressure Ant/Post: " + gaitCycleData.MeanSDGroundPressureSymmetryAnteroposteriorRight);
            sb.AppendLine("Pressure Med/Lat:  " + gaitCycleData.MeanSDGroundPressureSymmetryMediolateralRight);

            MeanSDOutputText = sb.ToString();
        }

        /// <summary>
        /// Stores the manual offset and, with a video, moves the video's BeginTime to the sum of
        /// both offsets, so a positive sum starts the video later. E.g. auto 1200 ms and new manual
        /// -500 ms give BeginTime 700 ms, and TimelineChanged reports the delay going from -1200 to
        /// -700 ms. Without a video only the manual offset is kept.
        /// </summary>
        private void applyOffsets(double manualOffset)
        {
            // Apply manual offset
            var delay = TimeSpan.FromMilliseconds(-(mVideoOffsetAuto + mVideoOffsetManual));

            mVideoOffsetManual = manualOffset;
            if (IsVideoAvailable)
            {
                double overallVideoOffset = mVideoOffsetAuto + mVideoOffsetManual;
                // Needs mVideoTimeline, which is why OnSuspendAsync calls this method before
                // clearing that field.
                mVideoTimeline.BeginTime = TimeSpan.FromMilliseconds(overallVideoOffset);
                var newDelay = TimeSpan.FromMilliseconds(-(mVideoOffsetAuto + mVideoOffsetManual));
                TimelineChanged?.Invoke(this, new TimelineChangedEventArgs(delay, newDelay)); // Update calculated Mks
            }
        }

        /// <summary>
        /// Goes through the TestDistance setter, so the chart is updated only when the value really
        /// changes and a chart exists.
        /// </summary>
        private void updateTestDistance(TestBO test)
        {
            TestDistance = test.Distance;
        }

        /// <summary>
        /// Skips the write when there is no test or the stored offset already matches, so the timer
        /// and suspend together do not save the same value twice.
        /// </summary>
        private async Task saveVideoOffset()
        {
            var test = Test;
            if (test == null || test.VideoOffset == mVideoOffsetManual)
            {
                return;
            }

            test.VideoOffset = mVideoOffsetManual;
            await SimpleIoc.Default.GetInstance<TestModel>().UpdateAsync(test).ConfigureAwait(false);
        }

        /// <summary>
        /// Loads the editable fields, builds the line chart and computes the automatic video
        /// offset. It then builds the parallel timeline, applies the stored manual offset and
        /// computes the first figures. OnSuspendAsync undoes most of this, so the pair can run
        /// again on the next visit.
        /// </summary>
        public override async Task OnResumeAsync()
        {
            // Early instantiate the ViewModel from the DataBase
            TestBO test = null;
            var fileOperator = SimpleIoc.Default.GetInstance<IFileOperator>();
            try
            {
                // The fields are filled before CanSave is cleared, because their setters turn it
                // on.
                test = Test;
                Comment = test.Comment;
                // A default pair with a null key means no aide matched the test's value, so the
                // first entry of the list is used.
                AidesUsed = AidesAvailable.FirstOrDefault(e => e.Value == test.Aides);
                if (AidesUsed.Key == null)
                {
                    AidesUsed = AidesAvailable.First();
                }
                Rating = test.Rating;
                // A NaN distance shows as an empty field, which saving later reads as 0.
                Length = !double.IsNaN(test.Distance) ? test.Distance.ToString(CultureInfo.InvariantCulture) : "";
                CanSave = false;
                VideoPath = fileOperator.GetVideoPath(test);
                IsVideoAvailable = File.Exists(VideoPath);
                // LineChart is null at this point, so this only stores the distance; it is passed
                // to the chart constructor below.
                updateTestDistance(test);
            }
            catch
            {
                // Any exception ends up here. Only a missing test stops the resume, breaking into
                // an attached debugger first; with a test present the method goes on with whatever
                // fields were already set.
                if (test == null)
                {
                    if (Debugger.IsAttached) Debugger.Break();
                    return;
                }
            }

            // The chart is built from the test's data files, the stored distance and the right
            // sole's firmware version. Its resume keeps the captured context, so the rest of this
            // method stays on that context.
            LineChart = new LineChartViewModel(fileOperator.GetPressureDataPath(test), fileOperator.GetAccelerationDataPath(test), TestDistance, test.FirmwareVersionRight);
            await LineChart.OnResumeAsync().ConfigureAwait(true);

            // Again Lazy evaluation: only show videp when available and offset could be calculated
            if (test.VideoStartTime != null)
            {
                // calculate mesaurement difference between video and Mks
                double videoStart = (test.VideoStartTime.Value.Ticks / TimeSpan.TicksPerMillisecond);
                double dataStart = (LineChart.GetStartTimeUTC().Ticks / TimeSpan.TicksPerMillisecond);
                // Positive when the video started after the sole data, e.g. video at 10:00:02.000
                // and data at 10:00:00.500 give 1500 ms.
                mVideoOffsetAuto = videoStart - dataStart;

                // Normalize heuristic, when user incorrectly setup PC time zone (RTC in Mks is always UTC!)
                if (Math.Abs(mVideoOffsetAuto) > OffsetScalingMs)
                {
                    // OffsetScalingMs serves here as the tolerance: an offset over 10 s is retried
                    // against the data start shifted by the fixed constant, and it is kept shifted
                    // only if it then lands within 10 s.
                    if (Math.Abs(videoStart - (dataStart - 274877906944)) <= OffsetScalingMs)
                    {
                        mVideoOffsetAuto = mVideoOffsetAuto - 274877906944;
                    }
                    else
                    {
                        // Did not get matching, set to zero.
                        mVideoOffsetAuto = 0;
                    }
                }
            }
            else
            {
                // Without a recorded video start the video and sole data are taken to start
                // together, before the manual offset.
                mVideoOffsetAuto = 0;
            }

            // Forever keeps the parent clock running after its children end.
            mTimeline = new ParallelTimeline(TimeSpan.Zero, Duration.Automatic);
            mTimeline.Duration = Duration.Forever;

            mSoleDataAnimation = new DoubleAnimation();
            mVideoTimeline = new MediaTimeline();

            var firstAndLastTimestamp = LineChart.GetFirstAndLastTimestamp();

            if (firstAndLastTimestamp == null)
            {
                // Without timestamps the sole animation has zero length.
                mSoleDataAnimation.Duration = new Duration(TimeSpan.Zero);
            }
            else
            {
                // From and To are timestamps in milliseconds, and the duration is their
                // difference, so the value moves one unit per millisecond at normal speed; 1000 to
                // 61000 runs for 60 s.
                mSoleDataAnimation.From = firstAndLastTimestamp.Value.Item1;
                mSoleDataAnimation.To = firstAndLastTimestamp.Value.Item2;
                // Choose one which will result in the expected Duration based on the first ts and last ts
                mSoleDataAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(firstAndLastTimestamp.Value.Item2 - firstAndLastTimestamp.Value.Item1));
                mSoleDataAnimation.RepeatBehavior = new RepeatBehavior(1d);
            }

            // The sole animation always starts at zero, and the video start is set relative to it
            // by applyOffsets.
            mSoleDataAnimation.BeginTime = TimeSpan.Zero;
            mTimeline.Children.Add(mSoleDataAnimation);

            // Attention: WPF Media feature "Auto Play" desperately does not work hence the many questions
            // https://stackoverflow.com/questions/1296672/mediaelement-source-and-autoplay-property
            // Note: when no online corrections are required data shall be corrected off-line as it is required
            // also for the quality of ouput data (COP cyclogramm start/end position need Left and Right data)

            // Animation on video image should take place only when a video is available
            if (IsVideoAvailable)
            {
                // The video joins the same parallel timeline, so one clock group drives both and
                // SetClock can split them again.
                mVideoTimeline.Source = new Uri(VideoPath);
                mTimeline.Children.Add(mVideoTimeline);
                mVideoTimeline.RepeatBehavior = new RepeatBehavior(1d);
                mVideoTimeline.Duration = Duration.Forever;
                // A stored ratio of zero or below falls back to normal speed.
                if (test.VideoPlaybackRatio <= 0)
                {
                    mVideoTimeline.SpeedRatio = 1; // Default
                }
                else
                {
                    mVideoTimeline.SpeedRatio = test.VideoPlaybackRatio;
                }
            }
            // Apply stored offset, also updates the delay when used for calculated Mks
            double offsetm = test.VideoOffset;
            // The view is told the stored offset in slider units first, then the offset is applied
            // to the video start and the sole delay.
            ManualOffsetChanged?.Invoke(this, new ValueChangedEventArgs(0, offsetm / OffsetScalingMs));
            applyOffsets(offsetm);

            // Calculate initial progress bars
            UpdateBalanceValues();
            // The first figures need the chart built above, so they come last.
            UpdateGaitCycleValues();
        }

        /// <summary>
        /// Non-zero only when the offsets sum below zero, i.e. the video should lead the sole data;
        /// e.g. a sum of -700 ms gives a 700 ms sole delay, and any sum of zero or above gives
        /// none.
        /// </summary>
        public TimeSpan GetSoleDelay()
        {
            double delay = mVideoOffsetAuto + mVideoOffsetManual;

            return delay < 0 ? TimeSpan.FromMilliseconds(Math.Abs(delay)) : TimeSpan.Zero;
        }

        /// <summary>
        /// Null before the first resume and after a suspend.
        /// </summary>
        public Timeline GetTimeline()
        {
            return mTimeline;
        }

        /// <summary>
        /// A null group is ignored. When several clocks of one kind exist, the last one found is
        /// passed on, and a group without a video passes a null media clock.
        /// </summary>
        public void SetClock(ClockGroup clockGroup)
        {
            if (clockGroup == null)
            {
                return;
            }

            AnimationClock animationClock = null;
            MediaClock mediaClock = null;

            foreach (Clock c in clockGroup.Children)
            {
                if (c is AnimationClock)
                {
                    animationClock = c as AnimationClock;
                }
                else if (c is MediaClock)
                {
                    mediaClock = c as MediaClock;
                }
            }
            ClockChanged?.Invoke(this, new ClockChangedEventArgs(mediaClock, animationClock));
        }

        /// <summary>
        /// Saves the offset first, then empties and drops the timeline, and finally suspends and
        /// clears both charts.
        /// </summary>
        public override async Task OnSuspendAsync()
        {
            // Save offset
            await saveVideoOffset().ConfigureAwait(true);

            // Clear all visuals. Otherwise when we renavigate they WILL start playing
            mTimeline?.Children.Clear();
            // The manual offset is unchanged, so this re-raises TimelineChanged with equal old and
            // new delay, and it must run while mVideoTimeline is still set.
            applyOffsets(mVideoOffsetManual); // Hijack update of all related visusals
            mVideoTimeline = null;
            mSoleDataAnimation = null;
            mTimeline = null;

            if (LineChart != null)
            {
                await LineChart.OnSuspendAsync().ConfigureAwait(false);
                LineChart = null;
            }

            if (StepChart != null)
            {
                await StepChart.OnSuspendAsync().ConfigureAwait(false);
                StepChart = null;
            }
        }

        /// <summary>
        /// Only the save timer is released; clearing the field makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            // Cancel timer/free resources
            if (mManualOffsetSaveTimer != null)
            {
                mManualOffsetSaveTimer.Dispose();
                mManualOffsetSaveTimer = null;
            }

            GC.SuppressFinalize(this);
        }


    }
}
