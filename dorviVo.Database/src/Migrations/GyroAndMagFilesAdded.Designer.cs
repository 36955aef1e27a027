using System;
using dorviVo.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace dorviVo.Database.Migrations
{
    [DbContext(typeof(DorviVoContext))]
    [Migration("20230220125140_GyroAndMagFilesAdded")]
    partial class GyroAndMagFilesAdded
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "2.2.4-servicing-10062");

            modelBuilder.Entity("dorviVo.Database.DTOs.PatientDTO", b =>
                {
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

            modelBuilder.Entity("dorviVo.Database.DTOs.TestDTO", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("AccelerationDataFilename");

                    b.Property<int>("Aides");

                    b.Property<string>("Comment");

                    b.Property<DateTime>("Date");

                    b.Property<string>("FirmwareVersionLeft");

                    b.Property<string>("FirmwareVersionRight");

                    b.Property<string>("GyroDataFilename");

                    b.Property<double?>("Length");

                    b.Property<string>("MagnDataFilename");

                    b.Property<int?>("PatientId");

                    b.Property<string>("PressureDataFilename");

                    b.Property<int>("Rating");

                    b.Property<byte[]>("SoleAddress");

                    b.Property<byte[]>("SoleAddressSec");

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

            modelBuilder.Entity("dorviVo.Database.DTOs.PatientDTO", b =>
                {
                    b.HasOne("dorviVo.Database.DTOs.UserDTO", "User")
                        .WithMany("Patients")
                        .HasForeignKey("UserId");
                });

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
