/*
 * Shows user administration. An administrator gets a list of all users ordered by login name and
 * picks one, or adds one, to open an editor. Other users get an editor for their own account
 * straight away. ShowEditUserAsync keeps the editor until its CompletionTask finishes, reloads the
 * list after save, create or delete, then suspends and removes the editor and clears the
 * selection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.App.Models;
using dorviVo.Base.BusinessObjects;
using dorviVo.App.Utils;

namespace dorviVo.App.ViewModels
{
  internal class UserSettingsViewModel : BaseViewModel
  {
    private readonly UserModel mUserModel = SimpleIoc.Default.GetInstance<UserModel>();
    private readonly AuthenticationModel mAuthenticationModel = SimpleIoc.Default.GetInstance<AuthenticationModel>();
    private List<UserBO> mUsers = new List<UserBO>();
    private UserBO mSelectedUser;
    private UserEditViewModel mUserEditViewModel;
    private bool mIsAdminMode;

    public override async Task OnResumeAsync()
    {
      var currentUser = mAuthenticationModel.User;
      IsAdminMode = currentUser.IsAdmin;

      if (IsAdminMode)
      {
        await ReloadUserListAsync().ConfigureAwait(true);
      }
      else
      {
        // The editor is opened on the current user's own account. Its CompletionTask is not
        // awaited here, so UserEditViewModel stays set until the page is left.
        UserEditViewModel = new UserEditViewModel(currentUser, false, true, IsAdminMode);
        await UserEditViewModel.OnResumeAsync().ConfigureAwait(true);
      }
    }

    public override async Task OnSuspendAsync()
    {
      if (UserEditViewModel != null)
      {
        await UserEditViewModel.OnSuspendAsync().ConfigureAwait(true);
      }
    }

    public List<UserBO> Users
    {
      get => mUsers;
      set
      {
        // Reference comparison. ReloadUserListAsync always assigns a new list, so every reload is
        // announced.
        if (mUsers == value) return;

        mUsers = value;
        RaisePropertyChanged();
      }
    }

    public UserBO SelectedUser
    {
      get => mSelectedUser;
      set
      {
        if (mSelectedUser == value) return;

        mSelectedUser = value;
        RaisePropertyChanged();

        // Choosing a user opens the editor; setting the selection back to null opens nothing.
        if (value != null)
        {
          HandleExceptions(async () =>
          {
            await ShowEditUserAsync(false);
          });
        }
      }
    }

    public UserEditViewModel UserEditViewModel
    {
      get => mUserEditViewModel;
      set
      {
        if (mUserEditViewModel == value) return;

        mUserEditViewModel = value;
        RaisePropertyChanged();
        RaisePropertyChanged("IsUserEditVisible");
      }
    }

    public bool IsUserEditVisible => UserEditViewModel != null;

    public bool IsAdminMode
    {
      get => mIsAdminMode;
      set
      {
        if (mIsAdminMode == value) return;

        mIsAdminMode = value;
        RaisePropertyChanged();
      }
    }

    /// <summary>
    /// A new command is built each time this property is read.
    /// </summary>
    public ICommand AddUserCommand
    {
      get
      {
        return new RelayCommand(() =>
          {
            HandleExceptions(async () =>
            {
              await ShowEditUserAsync(true);
            });
          });
      }
    }

    private async Task ReloadUserListAsync()
    {
      var users = await mUserModel.GetAllAsync().ConfigureAwait(true);
      Users = users.OrderBy(u => u.LoginName).ToList();
    }

    private async Task ShowEditUserAsync(bool isCreateMode)
    {
      if (!isCreateMode && SelectedUser == null) return;

      // Tells the editor whether the selected user is the logged-in one, compared by Id.
      bool isCurrentUser = !isCreateMode && mAuthenticationModel.User.Id == SelectedUser.Id;
      UserEditViewModel = new UserEditViewModel(isCreateMode ? new UserBO() : SelectedUser, isCreateMode, isCurrentUser, IsAdminMode);
      await UserEditViewModel.OnResumeAsync().ConfigureAwait(true);

      switch (await UserEditViewModel.CompletionTask.ConfigureAwait(true))
      {
        case UserEditViewModel.Result.Cancel:
          break;
        case UserEditViewModel.Result.Save:
        case UserEditViewModel.Result.Create:
        case UserEditViewModel.Result.Delete:
          await ReloadUserListAsync().ConfigureAwait(true);
          break;
        // No defined result reaches this branch; any other value throws.
        default: throw new System.InvalidOperationException();
          
      }
      await UserEditViewModel.OnSuspendAsync().ConfigureAwait(true);
      UserEditViewModel = null;

      // Reset after the editor closes, so picking the same user again changes the selection and
      // reopens the editor.
      SelectedUser = null;
    }
  }
}
