/*
 * Edits one user account on a copy of the given UserBO and reports how editing ended through
 * CompletionTask. The field setters change the copy and mark it dirty. Save validates the copy,
 * stores it through UserModel, writes it back into the original and reinitialises, while Cancel
 * reinitialises from the unchanged original. In edit mode the password is left alone unless it is
 * changed, so the stored hash is kept; the hash is rebuilt from login name and password only while
 * IsPasswordChanged is set. The completion task keeps only its first result, so each instance
 * reports one outcome.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.App.Models;
using dorviVo.App.Utils;
using dorviVo.App.Utils.StateManager;
using dorviVo.App.ViewModels.Dialogs;
using dorviVo.Base.BusinessObjects;
using dorviVo.App.Properties;

namespace dorviVo.App.ViewModels
{
  internal class UserEditViewModel : BaseViewModel
  {
    /// <summary>
    /// Passwords of 5 characters are rejected; 6 or more are accepted.
    /// </summary>
    private const int MIN_PASSWORD_LENGTH = 6;
    /// <summary>
    /// Placeholder put into both password fields in edit mode so they are not empty. It is never
    /// hashed while IsPasswordChanged stays false.
    /// </summary>
    private const string DUMMY_PASSWORD = "_DUMMY";

    private readonly UserModel mUserModel = SimpleIoc.Default.GetInstance<UserModel>();
    /// <summary>
    /// Completed by Save, Delete or Cancel; TrySetResult ignores every result after the first.
    /// </summary>
    private readonly TaskCompletionSource<Result> mCompletion = new TaskCompletionSource<Result>();

    private UserBO mOriginalUser;
    private UserBO mUser;
    private string mPassword;
    private string mRepeatedPassword;
    private string mErrorMessage;
    private bool mIsDirty;
    private bool mIsPasswordChanged;
    private bool mCanDelete;

    public enum Result
    {
      Cancel,
      Save,
      Create,
      Delete
    }

    public UserEditViewModel(UserBO user, bool isCreateMode, bool isCurrentUser, bool isAdminMode)
    {
      mOriginalUser = user;
      IsCurrentUser = isCurrentUser;
      IsCreateMode = isCreateMode;
      IsAdminMode = isAdminMode;

      Init();
    }

    /// <summary>
    /// Called on construction and again after Save and Cancel, so editing restarts from a fresh
    /// copy of mOriginalUser.
    /// </summary>
    private void Init()
    {
      mUser = mOriginalUser.CreateCopy();
      ErrorMessage = String.Empty;
      // In create mode this setter also sets IsDirty, which is why IsDirty is reset to false
      // below.
      IsPasswordChanged = IsCreateMode;
      Password = RepeatedPassword = IsCreateMode ? String.Empty : DUMMY_PASSWORD;
      CanDelete = IsAdminMode && !IsCurrentUser && !IsCreateMode;

      IsDirty = false;

      // These properties read straight from mUser, which was just replaced without going through
      // their setters, so their changes are announced by hand.
      RaisePropertyChanged("LoginName");
      RaisePropertyChanged("DisplayName");
      RaisePropertyChanged("IsDisabled");
      RaisePropertyChanged("IsAdmin");
    }

    /// <summary>
    /// Returns the first error message found, or null when the input is valid. The checks run in
    /// this order: empty login name, duplicate login name, empty display name, then the password
    /// checks when a new password is entered. When it succeeds with a new password, it also writes
    /// the hash into mUser.
    /// </summary>
    private async Task<string> ValidateAsync()
    {
      // Trimming goes through the setters. A name that changes when trimmed marks the user dirty,
      // and a changed login name also switches to password entry.
      LoginName = LoginName?.Trim();
      DisplayName = DisplayName?.Trim();

      if (string.IsNullOrEmpty(LoginName))
      {
        return Properties.Resources.Usermanagement_Error_LoginNameEmpty;
      }

      var existingUsers = (await mUserModel.GetAllAsync().ConfigureAwait(false)).Where(u => u.LoginName == LoginName);
      if (!IsCreateMode)
      {
        // When editing, the user's own record carries the same login name, so it is excluded by
        // id.
        existingUsers = existingUsers.Where(u => u.Id != mUser.Id);
      }
      if (existingUsers.Any())
      {
        return Properties.Resources.Usermanagement_Error_LoginNameDuplicate;
      }

      if (string.IsNullOrEmpty(DisplayName))
      {
        return Properties.Resources.Usermanagement_Error_DisplayNameEmpty;
      }

      if (IsPasswordChanged)
      {
        // Mismatch is checked before emptiness, so one empty field next to a filled one reports a
        // mismatch.
        if (Password != RepeatedPassword)
        {
          return Properties.Resources.Usermanagement_Error_PasswordMismatch;
        }
        else if (string.IsNullOrEmpty(Password))
        {
          return Properties.Resources.Usermanagement_Error_PasswordEmpty;
        }
        else if (Password.Length < MIN_PASSWORD_LENGTH)
        {
          return string.Format(CultureInfo.InvariantCulture, Properties.Resources.Usermanagement_Error_PasswordTooShort, MIN_PASSWORD_LENGTH);
        }

        // The hash depends on the login name as well as the password.
        mUser.PasswordHash = PasswordHelper.CreatePwdHash(LoginName, Password);
      }

      return null;
    }


    public override Task OnResumeAsync()
    {
      return Task.CompletedTask;
    }


    public override Task OnSuspendAsync()
    {
      return Task.CompletedTask;
    }


    public string LoginName
    {
      get => mUser.LoginName;
      set
      {
        if (mUser.LoginName == value) return;

        mUser.LoginName = value;
        IsDirty = true;
        RaisePropertyChanged();

        // Because the hash is built from the login name, renaming requires a new password, so the
        // fields are cleared and password entry is enabled. Once IsPasswordChanged is set, this
        // happens only once.
        if (!IsPasswordChanged)
        {
          IsPasswordChanged = true;
          Password = String.Empty;
          RepeatedPassword = String.Empty;
        }
      }
    }

    public string DisplayName
    {
      get => mUser.DisplayName;
      set
      {
        if (mUser.DisplayName == value) return;

        mUser.DisplayName = value;
        IsDirty = true;
        RaisePropertyChanged();
      }
    }

    public bool IsDisabled
    {
      get => mUser.IsDisabled;
      set
      {
        if (mUser.IsDisabled == value) return;

        mUser.IsDisabled = value;
        IsDirty = true;
        RaisePropertyChanged();
      }
    }

    public bool IsAdmin
    {
      get => mUser.IsAdmin;
      set
      {
        if (mUser.IsAdmin == value) return;

        mUser.IsAdmin = value;
        IsDirty = true;
        RaisePropertyChanged();
      }
    }

    public string Password
    {
      get => mPassword;
      set
      {
        if (mPassword == value) return;

        mPassword = value;
        RaisePropertyChanged();
      }
    }

    public string RepeatedPassword
    {
      get => mRepeatedPassword;
      set
      {
        if (mRepeatedPassword == value) return;

        mRepeatedPassword = value;
        RaisePropertyChanged();
      }
    }

    public string ErrorMessage
    {
      get => mErrorMessage;
      set
      {
        if (mErrorMessage == value) return;

        mErrorMessage = value;
        RaisePropertyChanged();
      }
    }

    public bool IsDirty
    {
      get => mIsDirty;
      set
      {
        if (mIsDirty == value) return;

        mIsDirty = value;

        RaisePropertyChanged();
        // CanCancel is derived from IsDirty, so its binding must refresh too.
        RaisePropertyChanged("CanCancel");
      }
    }

    public bool IsPasswordChanged
    {
      get => mIsPasswordChanged;
      set
      {
        if (mIsPasswordChanged == value) return;

        mIsPasswordChanged = value;
        IsDirty = true;
        RaisePropertyChanged();
      }
    }

    public bool IsCreateMode { get; }
    public bool IsAdminMode { get; }
    public bool IsCurrentUser { get; }
    public bool CanDelete
    {
      get => mCanDelete;
      set
      {
        if (mCanDelete == value) return;

        mCanDelete = value;
        RaisePropertyChanged();
      }
    }

    public Task<Result> CompletionTask => mCompletion.Task;
    public bool CanChangeIsAdmin => IsAdminMode && !IsCurrentUser;
    public bool CanChangeIsEnabled => IsAdminMode && !IsCurrentUser;
    /// <summary>
    /// Non-admin users can cancel only after making a change.
    /// </summary>
    public bool CanCancel => IsAdminMode || IsDirty;

    public ICommand SaveCommand
    {
      get
      {
        if (mSaveCommand == null)
        {
#pragma warning disable 1998
          mSaveCommand = new RelayCommand(() =>
          {
            HandleExceptions(async () =>
            {
              // A null ErrorMessage means validation passed. A non-null message stays on screen
              // and nothing is stored.
              ErrorMessage = await ValidateAsync();
              if (ErrorMessage != null) return;

              Result result;
              if (IsCreateMode)
              {
                // Creating a user outside admin mode stops in an attached debugger but then
                // carries on.
                if (!IsAdminMode) Debugger.Break();

                await mUserModel.CreateAsync(mUser);
                result = Result.Create;
              }
              else
              {
                await mUserModel.UpdateAsync(mUser);
                result = Result.Save;
              }

              // Copies the stored edits into the original so that the new copy made by Init starts
              // from the saved state.
              mUser.CopyTo(ref mOriginalUser);
              Init();
              mCompletion.TrySetResult(result);
            });
          });
        }
        return mSaveCommand;
      }
    }
    private ICommand mSaveCommand;

    public ICommand DeleteCommand
    {
      get
      {
        if (mDeleteCommand == null)
        {
#pragma warning disable 1998
          mDeleteCommand = new RelayCommand(() =>
          {
            HandleExceptions(async () =>
            {
              // Deletion requires admin mode and CanDelete, which is false for the current user
              // and in create mode. Otherwise it breaks into an attached debugger and does
              // nothing.
              if (!IsAdminMode || !CanDelete)
              {
                Debugger.Break();
                return;
              }

              var state = SimpleIoc.Default.GetInstance<StateManager>();
              var dialog = new DialogViewModel(Properties.Resources.Usermanagement_Dialog_Delete_Title, Properties.Resources.Usermanagement_Dialog_Delete_Text,
                Properties.Resources.Usermanagement_Dialog_Delete_No, Properties.Resources.Usermanagement_Dialog_Delete_Yes, null);
              // Deletion goes ahead only when the dialog returns Negative; any other result leaves
              // the user in place.
              if (await state.ShowDialogAsync(dialog).ConfigureAwait(true) != DialogResult.Negative) return;

              await mUserModel.DeleteAsync(mUser);
              mCompletion.TrySetResult(Result.Delete);
            });
          });
        }
        return mDeleteCommand;
      }
    }
    private ICommand mDeleteCommand;

    public ICommand CancelCommand
    {
      get
      {
        if (mCancelCommand == null)
        {
#pragma warning disable 1998
          mCancelCommand = new RelayCommand(() =>
          {
            HandleExceptions(() =>
            {
              // Discards the edits by copying the original again before reporting Cancel.
              Init();
              mCompletion.TrySetResult(Result.Cancel);
            });
          });
        }
        return mCancelCommand;
      }
    }
    private ICommand mCancelCommand;
  }
}
