/*
 * Keeps a list of recorded tests for display, filtered by a search text, and offers commands that
 * navigate to a new recording screen. OnResumeAsync reloads every test from TestModel into
 * mAllTests, copies the matching ones into mFilteredTests and subscribes to patient and
 * compare-selection events. OnSuspendAsync removes those subscriptions, so resume and suspend must
 * alternate. Any test's TestChanged event triggers a full reload, and patient changes update the
 * patient shown on the affected tests.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.App.Models;
using dorviVo.App.Utils.StateManager;
using dorviVo.App.Utils;

namespace dorviVo.App.ViewModels
{
  internal class TestsViewModel : SubContentViewModel
  {
    /// <summary>
    /// Every loaded test in load order; mFilteredTests holds the subset that passes MatchesFilter
    /// and is the collection exposed to the view.
    /// </summary>
    private ObservableCollection<TestViewModel> mAllTests;
    private PatientModel mPatientModel;
    private TestModel mTestModel;
    private ObservableCollection<TestViewModel> mFilteredTests;
    private string mTestFilter;
    private Visibility mClearFilterVisibility;
    private bool mIsTempTestAvailable;
    private ICommand mClearFilterCommand;
    private ICommand mNewRecordingCommand;
    private ICommand mReopenRecordingCommand;

    public TestsViewModel()
    {
      mPatientModel = SimpleIoc.Default.GetInstance<PatientModel>();
      mTestModel = SimpleIoc.Default.GetInstance<TestModel>();

      mAllTests = new ObservableCollection<TestViewModel>();
      mFilteredTests = new ObservableCollection<TestViewModel>();
      mClearFilterVisibility = Visibility.Hidden;
    }

    public ObservableCollection<TestViewModel> FilteredTests => mFilteredTests;

    /// <summary>
    /// A test matches when the filter is empty, when its patient text contains the filter ignoring
    /// case, when its id starts with it ignoring case, or when its number starts with it. With
    /// filter "12", tests numbered 12 and 120 match, and so does any patient text containing "12".
    /// </summary>
    private bool MatchesFilter(TestViewModel t)
    {
      return string.IsNullOrEmpty(mTestFilter) || (t.Patient?.ToUpperInvariant().Contains(mTestFilter.ToUpperInvariant()) == true) ||
        t.Id?.ToUpperInvariant().StartsWith(mTestFilter.ToUpperInvariant(), StringComparison.InvariantCulture) == true ||
        t.Number.ToString(CultureInfo.InvariantCulture).StartsWith(mTestFilter, StringComparison.InvariantCulture);
    }

    public string TestFilter
    {
      get => mTestFilter;
      set
      {
        if (mTestFilter == value) return;
        mTestFilter = value;
        // Rebuilds the filtered list from scratch instead of adding or removing single items. Only
        // ClearFilterVisibility and FilteredTests are announced here, not TestFilter itself.
        mFilteredTests.Clear();
        foreach (var item in mAllTests.Where(MatchesFilter).ToList())
        {
          mFilteredTests.Add(item);
        }

        ClearFilterVisibility = mTestFilter.Length > 0 ? Visibility.Visible : Visibility.Hidden;
        RaisePropertyChanged("FilteredTests");
      }
    }

    public Visibility ClearFilterVisibility
    {
      get => mClearFilterVisibility;
      set
      {
        if (mClearFilterVisibility == value) return;
        mClearFilterVisibility = value;
        RaisePropertyChanged();
      }
    }

    public bool IsTempTestAvailable
    {
      get => mIsTempTestAvailable;
      set
      {
        if (mIsTempTestAvailable == value) return;

        mIsTempTestAvailable = value;

        RaisePropertyChanged();
      }
    }


    public ICommand ClearFilterCommand
    {
      get
      {
#pragma warning disable 1998
        mClearFilterCommand = mClearFilterCommand ?? new RelayCommand(() =>
        {
          HandleExceptions(() =>
          {
            // The setter does not raise a change for TestFilter, so the next line tells the bound
            // filter box to show the cleared text.
            TestFilter = string.Empty;
            RaisePropertyChanged("TestFilter");
          });
        });
        return mClearFilterCommand;
      }
    }

    public ICommand NewRecordingCommand
    {
      get
      {
#pragma warning disable 1998
        mNewRecordingCommand = mNewRecordingCommand ?? new RelayCommand(() =>
        {
          HandleExceptions(async () =>
          {
            var state = SimpleIoc.Default.GetInstance<StateManager>();
            var newState = new RecordViewModel();
            await state.NavigateAsync(newState).ConfigureAwait(true);
          });
        });
        return mNewRecordingCommand;
      }
    }

    public ICommand ReopenRecordingCommand
    {
      get
      {
        #pragma warning disable 1998
        mReopenRecordingCommand = mReopenRecordingCommand ?? new RelayCommand(() =>
        {
          HandleExceptions(async () =>
          {
            var state = SimpleIoc.Default.GetInstance<StateManager>();
            var newState = new RecordViewModel();
            await state.NavigateAsync(newState).ConfigureAwait(true);
          });
        });
        return mReopenRecordingCommand;
      }
    }


    /// <summary>
    /// With a patient given, only tests whose patient SSN equals that patient's SSN are updated.
    /// With null, all patients are fetched, and each test gets the patient with its SSN, or null
    /// when none matches.
    /// </summary>
    async private void OnPatientsChangedAsync(PatientBO patient)
    {
      if (patient != null)
      {
        foreach (var test in mAllTests.Where(t => t.TestBO.Patient?.SSN == patient.SSN).ToList())
        {
          test.UpdatePatient(patient);
        }
      }
      else
      {
        var allPatients = await mPatientModel.GetAsync().ConfigureAwait(false);
        foreach (var test in mAllTests)
        {
          test.UpdatePatient(allPatients.FirstOrDefault(p => p.SSN == test.TestBO.Patient?.SSN));
        }
      }
    }

    /// <summary>
    /// Indexes into mAllTests; an index outside the list is ignored.
    /// </summary>
    private void OnDeselectLeftCompare(int index)
    {
      if (index >= 0 && index < mAllTests.Count)
      {
        mAllTests[index].IsLeftCompareChecked = false;
      }
    }

    private void OnDeselectRightCompare(int index)
    {
      if (index >= 0 && index < mAllTests.Count)
      {
        mAllTests[index].IsRightCompareChecked = false;
      }
    }


    /// <summary>
    /// Whether this view may be left is decided by RecordHelper's handling of an unsaved test, and
    /// its bool is returned unchanged.
    /// </summary>
    public override async Task<bool> HandleNavigateAsync(INavigationState destination)
    {
      return await RecordHelper.HandleUnsavedTestAsync(destination).ConfigureAwait(false);
    }

    /// <summary>
    /// Reloads the tests in TestModel first, then rebuilds both lists. Changes to mFilteredTests go
    /// through the dispatcher because the view binds to that collection.
    /// </summary>
    async private Task LoadTests()
    {
      await mTestModel.ReloadAllTestsAsync().ConfigureAwait(true);

      // unsubscribe and clear existing tests
      foreach (var test in mAllTests)
      {
        test.TestChanged -= TestViewModelOnTestChanged;
      }
      mAllTests.Clear();
      Application.Current.Dispatcher.Invoke(() =>
      {
        mFilteredTests.Clear();
      });

      // fill with new tests
      int number = mTestModel.Tests.Count;
      foreach (var testViewModel in mTestModel.Tests.Select(t => new TestViewModel(number--, t)))
      {
        mAllTests.Add(testViewModel);
        if (MatchesFilter(testViewModel))
        {
          Application.Current.Dispatcher.Invoke(() =>
          {
            mFilteredTests.Add(testViewModel);
          });
        }
        testViewModel.TestChanged += TestViewModelOnTestChanged;
      }
    }

    /// <summary>
    /// A change to any single test reloads the whole list, which also reapplies the current filter.
    /// </summary>
    private async void TestViewModelOnTestChanged(object sender, TestChangedEventArgs e)
    {
      await LoadTests().ConfigureAwait(true);
    }

    public override async Task OnResumeAsync()
    {
      // Busy mode lasts until the using block disposes it, so it covers both the reload and the
      // subscriptions.
      using (await SimpleIoc.Default.GetInstance<StateManager>().EnterBusyModeAsync().ConfigureAwait(true))
      {
        SimpleIoc.Default.GetInstance<TestModel>().ResetCompareSelection();

        await LoadTests().ConfigureAwait(true);
        mPatientModel.PatientsChanged += OnPatientsChangedAsync;
        mTestModel.DeselectLeftCompare += OnDeselectLeftCompare;
        mTestModel.DeselectRightCompare += OnDeselectRightCompare;

        // A temporary test is available when TestModel's temporary record holds a TestBO.
        IsTempTestAvailable = mTestModel.TempRecordInformation.TestBO != null;
      }
    }


    /// <summary>
    /// Removes the three subscriptions made in OnResumeAsync. TestChanged handlers on the tests
    /// stay attached until the next LoadTests.
    /// </summary>
    public override async Task OnSuspendAsync()
    {
      mPatientModel.PatientsChanged -= OnPatientsChangedAsync;
      mTestModel.DeselectLeftCompare -= OnDeselectLeftCompare;
      mTestModel.DeselectRightCompare -= OnDeselectRightCompare;
    }
  }
}
