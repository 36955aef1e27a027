/*
 * Adds two nullable text columns to the Test table for gyroscope and magnetometer data file names,
 * and Down removes them again.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace dorviVo.Database.Migrations
{
    public partial class GyroAndMagFilesAdded : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable columns let rows recorded before this change keep no value.
            migrationBuilder.AddColumn<string>(
                name: "GyroDataFilename",
                table: "Test",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "MagnDataFilename",
                table: "Test",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "GyroDataFilename",
                table: "Test");

            migrationBuilder.DropColumn(
                name: "MagnDataFilename",
                table: "Test");
        }
    }
}
