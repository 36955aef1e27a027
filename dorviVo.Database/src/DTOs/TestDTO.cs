/*
 * Entity class for the Test table: one recorded walking test with its rating and comment, the file
 * names of its video and sensor data, two sole addresses, values for aligning the video, firmware
 * versions and the walking conditions, linked to a patient and a user.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Net.NetworkInformation;

using dorviVo.Base.BusinessObjects;

namespace dorviVo.Database.DTOs
{
    [Table("Test")]
    public class TestDTO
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

        public PatientDTO Patient
        {
            get;
            set;
        }

        public int Rating
        {
            get;
            set;
        }

        public string Comment
        {
            get;
            set;
        }

        public string VideoFilename
        {
            get;
            set;
        }

        public string PressureDataFilename
        {
            get;
            set;
        }

        public string AccelerationDataFilename
        {
            get;
            set;
        }

        public string GyroDataFilename
        {
            get;
            set;
        }

        public string MagnDataFilename
        {
            get;
            set;
        }

        public DateTime Date
        {
            get;
            set;
        }

        /// <summary>
        /// Null when no length was recorded; Converter maps this to a NaN distance and back.
        /// </summary>
        public double? Length
        {
            get;
            set;
        }

        /// <summary>
        /// Both sole addresses are PhysicalAddress objects, and Converter passes them to the
        /// business object unchanged.
        /// </summary>
        public PhysicalAddress SoleAddress
        {
            get;
            set;
        }

        public PhysicalAddress SoleAddressSec
        {
            get;
            set;
        }

        /// <summary>
        /// A Guid identifier kept apart from the integer database Id.
        /// </summary>
        public Guid Uid
        {
            get;
            set;
        }

        public DateTime? VideoStartTime
        {
            get;
            set;
        }

        public double VideoOffset
        {
            get;
            set;
        }

        public string FirmwareVersionLeft
        {
            get;
            set;
        }

        public string FirmwareVersionRight
        {
            get;
            set;
        }

        /// <summary>
        /// New tests start with 1.0 here rather than 0.
        /// </summary>
        public double VideoPlaybackRatio
        {
            get;
            set;
        } = 1.0;

        /// <summary>
        /// New tests default to Way.Barefoot, while Aides starts at its enum's zero value.
        /// </summary>
        public Way Way
        {
            get;
            set;
        } = Way.Barefoot;

        public Aides Aides
        {
            get;
            set;
        } 
    }
}
