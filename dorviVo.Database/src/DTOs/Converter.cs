/*
 * Maps patient, test and user records between the entity classes and the business objects in both
 * directions, as extension methods. The WithoutRecursion methods copy only scalar fields. The
 * WithRecursionIfFilled methods also convert whatever child collections are present, each child
 * through a WithoutRecursion call, so links back to the parent cannot loop endlessly. Test
 * conversion converts its patient and user shallowly, and a missing test length is NaN in the
 * business object and null in the database.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;

using dorviVo.Base.BusinessObjects;

namespace dorviVo.Database.DTOs
{
    public static class Converter
    {

        #region Patient Conversion

        /// <summary>
        /// Copies the scalar fields and translates the gender enum, leaving out the tests and the
        /// owning user; a null record gives null.
        /// </summary>
        public static PatientBO ToPatientBoWithoutRecursion(this PatientDTO dto)
        {
            if (dto == null)
            {
                return null;
            }

            return new PatientBO
            {
                Id = dto.Id,
                FirstName = dto.FirstName,
                LastName = dto.LastName,
                SSN = dto.SSN,
                Birthday = dto.Birthday,
                Gender = Gender(dto.Gender),
                Comment = dto.Comment
            };
        }

        /// <summary>
        /// Adds tests only when Tests is not null. Each test gets its own shallow patient and user
        /// objects rather than a reference back to pbo.
        /// </summary>
        public static PatientBO ToPatientBoWithRecursionIfFilled(this PatientDTO dto)
        {
            if (dto == null)
            {
                return null;
            }

            PatientBO pbo = dto.ToPatientBoWithoutRecursion();
            if (dto.Tests != null)
            {
                // The Select is not materialised, so the conversion runs again each time TestBO is
                // enumerated and sees later changes to dto.Tests.
                pbo.TestBO = dto.Tests.Select(t => t.ToTestBoWithoutRecursion());
            }
            return pbo;
        }

        /// <summary>
        /// Inverse of ToPatientBoWithoutRecursion. It has no null check, so bo must not be null.
        /// </summary>
        public static PatientDTO ToPatientDtoWithoutRecursion(this PatientBO bo)
        {
            return new PatientDTO
            {
                Id = bo.Id,
                FirstName = bo.FirstName,
                LastName = bo.LastName,
                SSN = bo.SSN,
                Birthday = bo.Birthday,
                Gender = Gender(bo.Gender),
                Comment = bo.Comment
            };
        }

        /// <summary>
        /// Maps by member name rather than by number, so the two enums can be ordered
        /// independently. Any other value, such as (PatientDTO.GenderEnum)2, throws
        /// NotSupportedException.
        /// </summary>
        public static PatientBO.GenderEnum Gender(PatientDTO.GenderEnum dtoGender)
        {
            switch (dtoGender)
            {
                case PatientDTO.GenderEnum.Male:
                    return PatientBO.GenderEnum.Male;
                case PatientDTO.GenderEnum.Female:
                    return PatientBO.GenderEnum.Female;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Same mapping in the other direction, with the same exception for undefined values.
        /// </summary>
        public static PatientDTO.GenderEnum Gender(this PatientBO.GenderEnum boGender)
        {
            switch (boGender)
            {
                case PatientBO.GenderEnum.Male:
                    return PatientDTO.GenderEnum.Male;
                case PatientBO.GenderEnum.Female:
                    return PatientDTO.GenderEnum.Female;
                default:
                    throw new NotSupportedException();

            }
        }

        #endregion

        #region Test Conversion

        /// <summary>
        /// Converts the test together with its patient and user, each without their own
        /// collections. Null navigation properties stay null because those converters handle null.
        /// </summary>
        public static TestBO ToTestBoWithoutRecursion(this TestDTO dto)
        {
            if (dto == null)
            {
                return null;
            }

            // Distance example: a Length of 12.5 gives 12.5, and a null Length gives Double.NaN,
            // so the business object never holds a null distance.
            return new TestBO
            {
                Id = dto.Id,
                Patient = dto.Patient.ToPatientBoWithoutRecursion(),
                User = dto.User.ToUserBoWithoutRecursion(),
                Rating = dto.Rating,
                Comment = dto.Comment,
                VideoFilename = dto.VideoFilename,
                PressureDataFilename = dto.PressureDataFilename,
                AccelerationDataFilename = dto.AccelerationDataFilename,
                GyroDataFilename = dto.GyroDataFilename,
                MagnDataFilename = dto.MagnDataFilename,
                Date = dto.Date,
                Distance = (double)(dto.Length.HasValue ? dto.Length : Double.NaN),
                SoleAddress = dto.SoleAddress,
                SoleAddressSec = dto.SoleAddressSec,
                Uid = dto.Uid,
                VideoStartTime = dto.VideoStartTime,
                VideoOffset = dto.VideoOffset,
                FirmwareVersionLeft = dto.FirmwareVersionLeft,
                FirmwareVersionRight = dto.FirmwareVersionRight,
                VideoPlaybackRatio = dto.VideoPlaybackRatio,
                Aides = dto.Aides
            };
        }

        /// <summary>
        /// Patient is guarded with ?. because ToPatientDtoWithoutRecursion does not accept null,
        /// whereas ToUserDto handles a null user itself.
        /// </summary>
        public static TestDTO ToTestDtoWithoutRecursion(this TestBO bo)
        {
            if (bo == null)
            {
                return null;
            }

            // Length reverses the NaN rule: a Distance of NaN is stored as null, and any other
            // value, such as 7.2, is stored as it is. Patient and User become new DTO instances
            // that carry the existing Ids.
            return new TestDTO
            {
                Id = bo.Id,
                Patient = bo.Patient?.ToPatientDtoWithoutRecursion(),
                User = bo.User.ToUserDto(),
                Rating = bo.Rating,
                Comment = bo.Comment,
                VideoFilename = bo.VideoFilename,
                PressureDataFilename = bo.PressureDataFilename,
                AccelerationDataFilename = bo.AccelerationDataFilename,
                GyroDataFilename = bo.GyroDataFilename,
                MagnDataFilename = bo.MagnDataFilename,
                Date = bo.Date,
                Length = double.IsNaN(bo.Distance) ? (double?)null : bo.Distance,
                SoleAddress = bo.SoleAddress,
                SoleAddressSec = bo.SoleAddressSec,
                Uid = bo.Uid,
                VideoStartTime = bo.VideoStartTime,
                VideoOffset = bo.VideoOffset,
                FirmwareVersionLeft = bo.FirmwareVersionLeft,
                FirmwareVersionRight = bo.FirmwareVersionRight,
                VideoPlaybackRatio = bo.VideoPlaybackRatio,
                Aides = bo.Aides
            };
        }

        #endregion

        #region User Conversion

        /// <summary>
        /// Copies every user field, including PasswordHash and SessionKey; Patients and Tests are
        /// not assigned.
        /// </summary>
        public static UserBO ToUserBoWithoutRecursion(this UserDTO dto)
        {
            if (dto == null)
            {
                return null;
            }

            return new UserBO
            {
                Id = dto.Id,
                LoginName = dto.LoginName,
                PasswordHash = dto.PasswordHash,
                SessionKey = dto.SessionKey,
                DisplayName = dto.DisplayName,
                IsDisabled = dto.IsDisabled,
                IsDeleted = dto.IsDeleted,
                IsAdmin = dto.IsAdmin
            };
        }

        /// <summary>
        /// Turns non-null Patients and Tests collections into lists of shallow business objects; a
        /// null collection leaves the matching UserBO property unassigned.
        /// </summary>
        public static UserBO ToUserBoWithRecursionIfFilled(this UserDTO dto)
        {
            if (dto == null)
            {
                return null;
            }

            UserBO ubo = dto.ToUserBoWithoutRecursion();
            if (dto.Patients != null)
            {
                ubo.Patients = dto.Patients.Select(p => p.ToPatientBoWithoutRecursion()).ToList();
            }

            if (dto.Tests != null)
            {
                ubo.Tests = dto.Tests.Select(t => t.ToTestBoWithoutRecursion()).ToList();
            }

            return ubo;
        }

        /// <summary>
        /// Builds a user record without Patients or Tests, which stay null on the new UserDTO; a
        /// null user gives null.
        /// </summary>
        public static UserDTO ToUserDto(this UserBO bo)
        {
            if (bo == null)
            {
                return null;
            }

            return new UserDTO
            {
                Id = bo.Id,
                LoginName = bo.LoginName,
                PasswordHash = bo.PasswordHash,
                DisplayName = bo.DisplayName,
                IsDisabled = bo.IsDisabled,
                IsDeleted = bo.IsDeleted,
                IsAdmin = bo.IsAdmin
            };
        }

        #endregion
    }
}
