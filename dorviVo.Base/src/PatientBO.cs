/*
 * Plain patient record used by the request classes. CopyTo writes each property onto an existing
 * instance.
 */
using System;
using System.Collections.Generic;

public class PatientBO
{
    public enum GenderEnum
    {
        Male,
        Female
    }

    public int Id { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string SSN { get; set; }
    public DateTime Birthday { get; set; }
    public GenderEnum Gender { get; set; }
    public string Comment { get; set; }

    public IEnumerable<TestBO> TestBO { get; set; }

    /// <summary>
    /// dst must already exist, because it is filled in place rather than replaced. The TestBO
    /// collection reference is shared, not cloned.
    /// </summary>
    public void CopyTo(ref PatientBO dst)
    {
        dst.Id = Id;
        dst.FirstName = FirstName;
        dst.LastName = LastName;
        dst.SSN = SSN;
        dst.Birthday = Birthday;
        dst.Gender = Gender;
        dst.Comment = Comment;
        dst.TestBO = TestBO;
    }
}
