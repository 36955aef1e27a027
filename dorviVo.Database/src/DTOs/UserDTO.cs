/*
 * Entity class for the User table: login name, password hash, session key, display name, status
 * flags and navigation collections to the user's patients and tests.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace dorviVo.Database.DTOs
{
    [Table("User")]
    public class UserDTO
    {
        public int Id
        {
            get;
            set;
        }

        public string LoginName
        {
            get;
            set;
        }

        public string PasswordHash
        {
            get;
            set;
        }

        public string SessionKey
        {
            get;
            set;
        }

        /// <summary>
        /// Neither collection is initialised, so both are null unless loaded or set;
        /// ToUserBoWithRecursionIfFilled checks for this.
        /// </summary>
        public ICollection<PatientDTO> Patients
        {
            get;
            set;
        }

        public ICollection<TestDTO> Tests
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public bool IsDisabled
        {
            get;
            set;
        }

        public bool IsDeleted
        {
            get;
            set;
        }

        public bool IsAdmin
        {
            get;
            set;
        }
    }
}
