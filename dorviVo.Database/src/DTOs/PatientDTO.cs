/*
 * Entity class for the Patient table, holding personal data, the owning user and the patient's
 * tests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

using dorviVo.Base.BusinessObjects;

namespace dorviVo.Database.DTOs
{
    [Table("Patient")]
    public class PatientDTO
    {
        public int Id
        {
            get;
            set;
        }

        public UserDTO User
        {
            get;
            set;
        }

        public string FirstName
        {
            get;
            set;
        }

        public string LastName
        {
            get;
            set;
        }

        public string SSN
        {
            get;
            set;
        }

        public DateTime Birthday
        {
            get;
            set;
        }

        public GenderEnum Gender
        {
            get;
            set;
        }

        public string Comment
        {
            get;
            set;
        }

        /// <summary>
        /// Starts as an empty list, so tests can be added to a new patient without a null check.
        /// </summary>
        public ICollection<TestDTO> Tests
        {
            get;
            set;
        } = new List<TestDTO>();

        /// <summary>
        /// Stored as int, with Male as 0 and Female as 1, so reordering or inserting members
        /// changes what existing rows mean.
        /// </summary>
        public enum GenderEnum
        {
            Male,
            Female
        }
    }
}
