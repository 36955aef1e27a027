/*
 * Lets the user pick a license file, shows whether it is valid, and either activates it or asks to
 * close the application. SelectLicenseCommand loads the file through LicenseModel and updates
 * License, IsLicenseValid and ErrorText. ActivateCommand activates the last chosen path and
 * completes with Positive, while CloseApplicationCommand completes with Negative. State is shared
 * through mLicenseFilePath, so activation acts on whatever file was selected last.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.App.Models;
using dorviVo.App.Properties;
using dorviVo.App.Utils.StateManager;
using dorviVo.Base.Licencing;
using dorviVo.Base.Utils;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace dorviVo.App.ViewModels.Dialogs
{
    public class LicenseDialogViewModel : BaseViewModel, IDialog
    {
        /// <summary>
        /// Resolved from the IoC container when the view model is constructed, so LicenseModel must
        /// be registered by then.
        /// </summary>
        private readonly LicenseModel mLicenseModel = SimpleIoc.Default.GetInstance<LicenseModel>();
        /// <summary>
        /// Stays null until a file is chosen, and is overwritten before the file is opened, so it
        /// holds the newest choice even when loading that file failed.
        /// </summary>
        private string mLicenseFilePath;
        private LicenseContent mLicense;
        private string mLicenseProductNameLocalized;
        private bool mIsLicenseValid;
        private string mErrorText;
        private ICommand mSelectLicenseCommand;
        private ICommand mActivateCommand;
        private ICommand mCloseApplicationCommand;

        public override async Task OnResumeAsync() { }

        public override async Task OnSuspendAsync() { }

        public TaskCompletionSource<DialogResult> Completion { get; set; }

        public LicenseContent License
        {
            get => mLicense;
            // Setting License also refreshes the localized product name. A null license is looked
            // up as AppVariantType.Invalid.
            set
            {
                if (mLicense == value)
                    return;

                mLicense = value;
                LicenseProductNameLocalized = SimpleIoc.Default.GetInstance<IAppVariant>().GetProductNameLocalized(mLicense?.ProductVariant ?? AppVariantType.Invalid);
                RaisePropertyChanged(nameof(License));
            }
        }
        public string LicenseProductNameLocalized
        {
            get => mLicenseProductNameLocalized;
            set
            {
                if (mLicenseProductNameLocalized == value)
                    return;

                mLicenseProductNameLocalized = value;
                RaisePropertyChanged(nameof(LicenseProductNameLocalized));
            }
        }
        public bool IsLicenseValid
        {
            get => mIsLicenseValid;
            set
            {
                if (mIsLicenseValid == value)
                    return;

                mIsLicenseValid = value;
                RaisePropertyChanged(nameof(IsLicenseValid));
            }
        }
        public string ErrorText
        {
            get => mErrorText;
            set
            {
                if (mErrorText == value)
                    return;

                mErrorText = value;
                RaisePropertyChanged(nameof(ErrorText));
            }
        }
        public ICommand SelectLicenseCommand
        {
            get
            {
                if (mSelectLicenseCommand == null)
                {
                    // Runs inside HandleExceptions, and all outcomes are also handled locally by
                    // setting ErrorText and resetting License and IsLicenseValid.
                    mSelectLicenseCommand = new RelayCommand(() => HandleExceptions(() =>
                    {
                        try
                        {
                            // Cleared first so that an earlier error does not stay visible while a
                            // new file is chosen.
                            ErrorText = string.Empty;

                            var dialog = new System.Windows.Forms.OpenFileDialog
                            {
                                CheckFileExists = true,
                                Filter = "License Files (*.lic)|*.lic",
                                RestoreDirectory = true,
                            };

                            // If the file picker is cancelled, the previous license, validity and
                            // path remain in place.
                            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                                return;

                            mLicenseFilePath = dialog.FileName;
                            var (license, isValid) = mLicenseModel.Open(mLicenseFilePath);

                            if (license == null)
                            {
                                License = null;
                                IsLicenseValid = false;
                                return;
                            }

                            // A license that loads but is not valid is still shown, together with
                            // the mismatch message.
                            IsLicenseValid = isValid;
                            License = license;

                            if (!isValid)
                                ErrorText = Resources.License_Mismatch;
                        }
                        catch (InvalidLicenseException)
                        {
                            ErrorText = Resources.License_Invalid;
                            License = null;
                            IsLicenseValid = false;
                        }
                        catch (Exception ex)
                        {
                            ErrorText = ex.Message;
                            License = null;
                            IsLicenseValid = false;
                        }
                    }));
                }
                return mSelectLicenseCommand;
            }
        }
        public ICommand ActivateCommand
        {
            get
            {
                if (mActivateCommand == null)
                {
                    mActivateCommand = new RelayCommand(() => HandleExceptions(() =>
                    {
                        try
                        {
                            // Activates the most recently chosen path. On failure the dialog stays
                            // open with an error, and only success completes it with Positive.
                            mLicenseModel.Activate(mLicenseFilePath);
                        }
                        catch (Exception)
                        {
                            ErrorText = Resources.License_ActivateFailed;
                            return;
                        }
                        // Completion is read without a null check, so it must have been set before
                        // this command runs.
                        Completion.TrySetResult(DialogResult.Positive);
                    }));
                }
                return mActivateCommand;
            }
        }
        public ICommand CloseApplicationCommand
        {
            get
            {
                if (mCloseApplicationCommand == null)
                {
                    mCloseApplicationCommand = new RelayCommand(() => HandleExceptions(() =>
                    {
                        // Negative signals the caller to close the application; the dialog takes
                        // no further action itself.
                        Completion.TrySetResult(DialogResult.Negative);
                    }));
                }
                return mCloseApplicationCommand;
            }
        }
    }
}
