/*
 * Holds one user's login data, account flags and patient and test lists, and copies all of them
 * field by field into a new or existing object.
 */
using System.Collections.Generic;

namespace dorviVo.Base.BusinessObjects
{
    public class UserBO
    {
        public int Id { get; set; }
        public string LoginName { get; set; }
        public string PasswordHash { get; set; }
        public string SessionKey { get; set; }
        public string DisplayName { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsAdmin { get; set; }

        public List<PatientBO> Patients { get; set; }
        public List<TestBO> Tests { get; set; }

        public UserBO CreateCopy()
        {
            var copy = new UserBO();
            CopyTo(ref copy);
            return copy;
        }

        /// <summary>
        /// The copy is shallow: Patients and Tests are assigned by reference, so the copy and the
        /// original share the same lists and a change to either list shows in both. dst must not be
        /// null.
        /// </summary>
        public void CopyTo(ref UserBO dst)
        {
            dst.Id = Id;
            dst.LoginName = LoginName;
            dst.PasswordHash = PasswordHash;
            dst.SessionKey = SessionKey;
            dst.DisplayName = DisplayName;
            dst.IsDisabled = IsDisabled;
            dst.IsDeleted = IsDeleted;
            dst.IsAdmin = IsAdmin;
            dst.Patients = Patients;
            dst.Tests = Tests;
        }
    }
}
