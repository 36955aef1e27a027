/*
 * Creates the User, Patient and Test tables with their keys, indexes and relations, and seeds the
 * two users; Down drops the tables again.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace dorviVo.Database.Migrations
{
    public partial class InitialCreate : Migration
    {
        /// <summary>
        /// The tables are created in dependency order: User first, Patient next because it
        /// references User, and Test last because it references both. The seed rows follow the
        /// tables, and the foreign-key indexes come at the end.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Id is an autoincrementing SQLite integer key. Only the three flags are NOT NULL;
            // every string column, including PasswordHash and SessionKey, accepts null.
            migrationBuilder.CreateTable(
                name: "User",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    LoginName = table.Column<string>(nullable: true),
                    PasswordHash = table.Column<string>(nullable: true),
                    SessionKey = table.Column<string>(nullable: true),
                    DisplayName = table.Column<string>(nullable: true),
                    IsDisabled = table.Column<bool>(nullable: false),
                    IsDeleted = table.Column<bool>(nullable: false),
                    IsAdmin = table.Column<bool>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_User", x => x.Id);
                });

            // UserId is nullable, so a patient can exist without an owning user. Gender is stored
            // as its integer enum value.
            migrationBuilder.CreateTable(
                name: "Patient",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    UserId = table.Column<int>(nullable: true),
                    FirstName = table.Column<string>(nullable: true),
                    LastName = table.Column<string>(nullable: true),
                    SSN = table.Column<string>(nullable: true),
                    Birthday = table.Column<DateTime>(nullable: false),
                    Gender = table.Column<int>(nullable: false),
                    Comment = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Patient", x => x.Id);
                    // Ties Patient.UserId to User.Id; a null UserId satisfies the key.
                    table.ForeignKey(
                        name: "FK_Patient_User_UserId",
                        column: x => x.UserId,
                        principalTable: "User",
                        principalColumn: "Id");
                });

            // Length is the only nullable number here, matching the Converter's mapping of a NaN
            // distance to null. VideoOffset, VideoPlaybackRatio, Rating, Aides, Way and the Guid
            // Uid are required, so each insert must supply them.
            migrationBuilder.CreateTable(
                name: "Test",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PatientId = table.Column<int>(nullable: true),
                    UserId = table.Column<int>(nullable: true),
                    Rating = table.Column<int>(nullable: false),
                    Comment = table.Column<string>(nullable: true),
                    VideoFilename = table.Column<string>(nullable: true),
                    PressureDataFilename = table.Column<string>(nullable: true),
                    AccelerationDataFilename = table.Column<string>(nullable: true),
                    Date = table.Column<DateTime>(nullable: false),
                    Length = table.Column<double>(nullable: true),
                    SoleAddress = table.Column<byte[]>(nullable: true),
                    SoleAddressSec = table.Column<byte[]>(nullable: true),
                    Uid = table.Column<Guid>(nullable: false),
                    VideoStartTime = table.Column<DateTime>(nullable: true),
                    VideoOffset = table.Column<double>(nullable: false),
                    VideoPlaybackRatio = table.Column<double>(nullable: false),
                    FirmwareVersionLeft = table.Column<string>(nullable: true),
                    FirmwareVersionRight = table.Column<string>(nullable: true),
                    Aides = table.Column<int>(nullable: false),
                    Way = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Test", x => x.Id);
                    // A test links to its patient and to a user separately, and both links are
                    // nullable, so a test may have either one, both or neither.
                    table.ForeignKey(
                        name: "FK_Test_Patient_PatientId",
                        column: x => x.PatientId,
                        principalTable: "Patient",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_Test_User_UserId",
                        column: x => x.UserId,
                        principalTable: "User",
                        principalColumn: "Id");
                });

            // The seeded hashes are placeholders that match no password; the README says how an
            // operator sets the first admin password.
            migrationBuilder.InsertData(
                table: "User",
                columns: new[] { "Id", "DisplayName", "IsAdmin", "IsDeleted", "IsDisabled", "LoginName", "PasswordHash", "SessionKey" },
                values: new object[] { 1, "garrovan User", true, false, false, "garrovan", "PASSWORD_HASH_PLACEHOLDER_1", null });

            // Both seeded rows carry explicit Ids 1 and 2 in the autoincrement column, so new
            // users start above them. This second user starts deleted, and neither user has a
            // SessionKey.
            migrationBuilder.InsertData(
                table: "User",
                columns: new[] { "Id", "DisplayName", "IsAdmin", "IsDeleted", "IsDisabled", "LoginName", "PasswordHash", "SessionKey" },
                values: new object[] { 2, "Partner Test User", true, true, false, "partner", "PASSWORD_HASH_PLACEHOLDER_2", null });

            // Each foreign-key column gets an index, which speeds lookups of a user's patients and
            // tests and of a patient's tests.
            migrationBuilder.CreateIndex(
                name: "IX_Patient_UserId",
                table: "Patient",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_Test_PatientId",
                table: "Test",
                column: "PatientId");

            migrationBuilder.CreateIndex(
                name: "IX_Test_UserId",
                table: "Test",
                column: "UserId");
        }

        /// <summary>
        /// Drops the tables in the reverse of the order Up creates them, Test first and User last,
        /// so no table is dropped while another still references it. The seeded users are removed
        /// with the User table.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Test");

            migrationBuilder.DropTable(
                name: "Patient");

            migrationBuilder.DropTable(
                name: "User");
        }
    }
}
