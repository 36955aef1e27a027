/*
 * Describes the whole current database model: the Patient, Test and User tables with their
 * columns, keys, indexes and relations, plus two seeded users. EF Core's migration tooling
 * compares the entity classes against this description to work out the next schema change. It has
 * to stay in step with the latest migration's target model. Editing it without a matching
 * migration makes the next comparison miss changes or repeat them.
 */
using System;
using dorviVo.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace dorviVo.Database.Migrations
{
    [DbContext(typeof(DorviVoContext))]
    partial class DorviVoContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Columns are declared under their CLR types, so enum properties such as Gender appear as
        /// int and are stored as their numeric values.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "2.2.4-servicing-10062");

            // UserId is a nullable foreign key with no matching property on PatientDTO, so a
            // patient may have no owning user; the index on it serves lookups of a user's
            // patients.
            modelBuilder.Entity("dorviVo.Database.DTOs.PatientDTO", b =>
                {
                    // ValueGeneratedOnAdd makes the database assign Id when a row is inserted, so
                    // new entities can leave Id at 0.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("Birthday");

                    b.Property<string>("Comment");

                    b.Property<string>("FirstName");

                    b.Property<int>("Gender");

                    b.Property<string>("LastName");

                    b.Property<string>("SSN");

                    b.Property<int?>("UserId");

                    b.HasKey("Id");

                    b.HasIndex("UserId");

                    b.ToTable("Patient");
                });

            // Test links to both a patient and a user, each through its own nullable foreign key
            // column.
            modelBuilder.Entity("dorviVo.Database.DTOs.TestDTO", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AccelerationDataFilename");

                    // Aides, Rating and Way are all int columns.
                    b.Property<int>("Aides");

                    b.Property<string>("Comment");

                    b.Property<DateTime>("Date");

                    b.Property<string>("FirmwareVersionLeft");

                    b.Property<string>("FirmwareVersionRight");

                    b.Property<string>("GyroDataFilename");

                    // Length is nullable; Converter turns null into a NaN distance.
                    b.Property<double?>("Length");

                    b.Property<string>("MagnDataFilename");

                    b.Property<int?>("PatientId");

                    b.Property<string>("PressureDataFilename");

                    b.Property<int>("Rating");

                    // Both sole addresses are stored as byte arrays.
                    b.Property<byte[]>("SoleAddress");

                    b.Property<byte[]>("SoleAddressSec");

                    // Uid is a Guid column kept apart from the integer key Id.
                    b.Property<Guid>("Uid");

                    b.Property<int?>("UserId");

                    b.Property<string>("VideoFilename");

                    b.Property<double>("VideoOffset");

                    b.Property<double>("VideoPlaybackRatio");

                    b.Property<DateTime?>("VideoStartTime");

                    b.Property<int>("Way");

                    b.HasKey("Id");

                    b.HasIndex("PatientId");

                    b.HasIndex("UserId");

                    b.ToTable("Test");
                });

            modelBuilder.Entity("dorviVo.Database.DTOs.UserDTO", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("DisplayName");

                    b.Property<bool>("IsAdmin");

                    b.Property<bool>("IsDeleted");

                    b.Property<bool>("IsDisabled");

                    b.Property<string>("LoginName");

                    b.Property<string>("PasswordHash");

                    b.Property<string>("SessionKey");

                    b.HasKey("Id");

                    b.ToTable("User");

                    // HasData seeds two users with fixed Ids 1 and 2, and migrations insert or
                    // update these rows. Changing a value here without a migration leaves the
                    // database out of step. The second seeded user is already marked deleted.
                    b.HasData(
                        new
                        {
                            Id = 1,
                            DisplayName = "garrovan User",
                            IsAdmin = true,
                            IsDeleted = false,
                            IsDisabled = false,
                            LoginName = "garrovan",
                            PasswordHash = "PASSWORD_HASH_PLACEHOLDER_1"
                        },
                        new
                        {
                            Id = 2,
                            DisplayName = "Partner Test User",
                            IsAdmin = true,
                            IsDeleted = true,
                            IsDisabled = false,
                            LoginName = "partner",
                            PasswordHash = "PASSWORD_HASH_PLACEHOLDER_2"
                        });
                });

            // Each user owns many patients; the relation is optional because UserId is int?.
            modelBuilder.Entity("dorviVo.Database.DTOs.PatientDTO", b =>
                {
                    b.HasOne("dorviVo.Database.DTOs.UserDTO", "User")
                        .WithMany("Patients")
                        .HasForeignKey("UserId");
                });

            // A test belongs to at most one patient and one user, with Patient.Tests and
            // User.Tests as the inverse collections.
            modelBuilder.Entity("dorviVo.Database.DTOs.TestDTO", b =>
                {
                    b.HasOne("dorviVo.Database.DTOs.PatientDTO", "Patient")
                        .WithMany("Tests")
                        .HasForeignKey("PatientId");

                    b.HasOne("dorviVo.Database.DTOs.UserDTO", "User")
                        .WithMany("Tests")
                        .HasForeignKey("UserId");
                });
#pragma warning restore 612, 618
        }
    }
}
