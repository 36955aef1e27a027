/*
 * Holds the state behind a two-sided step chart: left and right step collections, legends, colors,
 * an alignment pair and one selected step index, where -1 means none. Both select commands write
 * the same SelectedStep, whose setter raises PropertyChanged and then StepSelected with the new
 * number. SetStepSelectEnable gates the select commands and clears the selection when disabling.
 * ResetSelectedStep clears it for bindings only, without raising StepSelected. The constructor
 * derives the selected colors by brightening the base ones.
 */
namespace dorviVo.App.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;

    using System.Windows.Media;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using static Views.Controls.StepInfo;
    using Color = System.Windows.Media.Color;

    /// <summary>
    /// Carries the step number raised with StepSelected; -1 is sent when the selection is cleared.
    /// </summary>
    public class StepSelectedEventArgs : EventArgs
    {
        /* Properties */
        public int Number { get; }

        /* C'tors */
        public StepSelectedEventArgs(int number)
        {
            Number = number;
        }
    }

    public class StepChartViewModel: BaseViewModel
    {
        /* Fields */
        private bool mStepSelectEnabled = true;
        private IEnumerable<Views.Controls.StepInfo> mLeftSteps;
        private IEnumerable<Views.Controls.StepInfo> mRightSteps;
        /// <summary>
        /// -1 means no selection; the setter lets it through even when unchanged, so a clear always
        /// notifies.
        /// </summary>
        private int mSelectedStep = -1;

        private Color mLeftColor;
        private Color mRightColor;
        private Color mLeftColorSelected;
        private Color mRightColorSelected;
        private Color mBackgroundColor;

        private Tuple<double, double> mAlignment = new Tuple<double, double>(0, 0);
        private string mLeftLegend = "";
        private string mRightLegend = "";

        /* Events */
        public event EventHandler<StepSelectedEventArgs> StepSelected;

        /* C'tors and Dtor*/
        public StepChartViewModel(): base()
        {
            LeftColor = Color.FromRgb(128, 168, 172);
            RightColor = Color.FromRgb(34, 60, 63);

            // Color.Multiply scales all four scRGB channels, alpha included, so the opaque alpha
            // of 1.0 becomes 1.5 here. Clamp then limits every channel to 0..1, which restores
            // full opacity and caps bright channels.
            var selectedColor = Color.Multiply(LeftColor, 1.5f);
            // Clamp mutates the struct it is called on, so it is applied to this local before
            // assignment.
            selectedColor.Clamp();
            LeftColorSelected = selectedColor;

            // The darker right color gets the larger factor, 4.0, so its selected shade is
            // brightened more strongly.
            selectedColor = Color.Multiply(RightColor, 4.0f);
            selectedColor.Clamp();
            RightColorSelected = selectedColor;

            BackgroundColor = Colors.Transparent;
        }

        /* Properties */
        public IEnumerable<Views.Controls.StepInfo> LeftSteps
        {
            get => mLeftSteps;
            set
            {
                // This is a reference comparison: reassigning the same collection instance raises
                // nothing, even if its contents changed, so only a new instance notifies.
                if(value == mLeftSteps)
                {
                    return;
                }
                mLeftSteps = value;
                RaisePropertyChanged(nameof (LeftSteps));
            }
        }

        public IEnumerable<Views.Controls.StepInfo> RightSteps
        {
            get => mRightSteps;
            set
            {
                if (value == mRightSteps)
                {
                    return;
                }
                mRightSteps = value;
                RaisePropertyChanged(nameof (RightSteps));
            }
        }

        public int SelectedStep
        {
            get => mSelectedStep;
            set
            {
                // Only a repeated non-negative value is ignored. Setting 3 twice notifies once,
                // but setting -1 twice notifies and fires StepSelected both times.
                if(value>=0 && value == mSelectedStep)
                {
                    return;
                }
                mSelectedStep = value;
                RaisePropertyChanged(nameof (SelectedStep));

                // Raised after PropertyChanged, so handlers already see the updated SelectedStep.
                StepSelected?.Invoke(this, new StepSelectedEventArgs(mSelectedStep));
            }
        }

        public Tuple<double, double> Alignment
        {
            get => mAlignment;
            set
            {
                // Tuple does not overload ==, so this compares references; a new tuple holding the
                // same two values still raises PropertyChanged.
                if(value == mAlignment)
                {
                    return;
                }
                mAlignment = value;
                RaisePropertyChanged(nameof(Alignment));
            }
        }

        public string LeftLegend
        {
            get => mLeftLegend;
            set
            {
                if(value == mLeftLegend)
                {
                    return;
                }
                mLeftLegend = value;
                RaisePropertyChanged(nameof(LeftLegend));
            }
        }

        public string RightLegend
        {
            get => mRightLegend;
            set
            {
                if (value == mRightLegend)
                {
                    return;
                }
                mRightLegend = value;
                RaisePropertyChanged(nameof(RightLegend));
            }
        }

        public Color LeftColor
        {
            get => mLeftColor;
            set
            {
                if(value == mLeftColor)
                {
                    return;
                }
                mLeftColor = value;
                RaisePropertyChanged(nameof(LeftColor));
            }
        }

        public Color RightColor
        {
            get => mRightColor;
            set
            {
                if (value == mRightColor)
                {
                    return;
                }
                mRightColor = value;
                RaisePropertyChanged(nameof(RightColor));
            }
        }

        public Color LeftColorSelected
        {
            get => mLeftColorSelected;
            set
            {
                if(value == mLeftColorSelected)
                {
                    return;
                }
                mLeftColorSelected = value;
                RaisePropertyChanged(nameof(LeftColorSelected));
            }
        }

        public Color RightColorSelected
        {
            get => mRightColorSelected;
            set
            {
                if(value == mRightColorSelected)
                {
                    return;
                }
                mRightColorSelected = value;
                RaisePropertyChanged(nameof(RightColorSelected));
            }
        }

        public Color BackgroundColor
        {
            get => mBackgroundColor;
            set
            {
                if(value == mBackgroundColor)
                {
                    return;
                }
                mBackgroundColor = value;
                RaisePropertyChanged(nameof(BackgroundColor));
            }
        }

        /* Commands */
        private ICommand mSelectLeftStepCommand;
        public ICommand SelectLeftStepCommand
        {
            // Lazily created and cached. The int parameter is the step number; while selection is
            // disabled the command runs but leaves SelectedStep unchanged.
            get => mSelectLeftStepCommand = mSelectLeftStepCommand ?? new RelayCommand<int>(
                (number) =>
                {
                    if (mStepSelectEnabled)
                    { 
                        SelectedStep = number;
                    }
                }
            );
        }

        private ICommand mSelectRightStepCommand;
        public ICommand SelectRightStepCommand
        {
            // Same body as the left command: both write the shared SelectedStep, so the value
            // alone does not show which side was chosen.
            get => mSelectRightStepCommand = mSelectRightStepCommand ?? new RelayCommand<int>(
                (number) =>
                {
                    if (mStepSelectEnabled)
                    {
                        SelectedStep = number;
                    }
                }
            );
        }

        private ICommand mUnselectStepsCommand;
        public ICommand UnselectStepsCommand
        {
            // This command is not gated by mStepSelectEnabled, so clearing still works while
            // selection is disabled.
            get => mUnselectStepsCommand = mUnselectStepsCommand ?? new RelayCommand(
                () =>
                {
                    // Unset "selected" state in viewmodel ...
                    SelectedStep = -1;
                }
            );
        }

        public void SetStepSelectEnable(bool enabled)
        {
            mStepSelectEnabled = enabled;
            // Disabling goes through the SelectedStep setter, so StepSelected fires with -1;
            // enabling leaves the current selection untouched.
            if(!enabled)
            { 
                SelectedStep = -1;
                // Let UI reset is selected state...
            }
        }

        public void ResetSelectedStep()
        {
            // This is a hack - I don't know how to reset the button state in the UI,
            // so make viewmodel doing this ...
            mSelectedStep = -1;
            // Writing the field bypasses the setter, so PropertyChanged is raised even when the
            // value was already -1, and StepSelected is not fired.
            RaisePropertyChanged(nameof(SelectedStep));
        }


        /* Methods */
        public override async System.Threading.Tasks.Task OnResumeAsync()
        {
        }

        public override async System.Threading.Tasks.Task OnSuspendAsync()
        {
        }
    }

}
