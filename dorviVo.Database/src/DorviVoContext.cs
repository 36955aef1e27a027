using GalaSoft.MvvmLight.Ioc;
using Microsoft.EntityFrameworkCore;
using dorviVo.Base.FileOperator;
using dorviVo.Database.DTOs;
using System.IO;

namespace dorviVo.Database
{
    public class DorviVoContext : DbContext
    {
        /// <summary>
        /// Startp of conection string
        /// </summary>
        private const string CONNECTION_STRING_PREFIX = "Data Source=";
        
        /// <summary>
        /// Filename of the sqlite database file
        /// </summary>
        private const string DATABASE_FILENAME = "data.db";

        /// <summary>
        /// Created a new database context
        /// </summary>
        public DorviVoContext() : base() { }

        public DbSet<UserDTO> User { get; set; }
        public DbSet<PatientDTO> Patient { get; set; }
        public DbSet<TestDTO> Test { get; set; }

        /// <summary>
        /// Configures the database context to use a SQLite database located at the specified storage path.
        /// </summary>
        /// <remarks>This method sets up the database connection string using the application's storage
        /// path. Ensure that the storage path is accessible and correctly configured before calling this method.</remarks>
        /// <param name="optionsBuilder">The <see cref="DbContextOptionsBuilder"/> used to configure the database context.</param>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            base.OnConfiguring(optionsBuilder);

            var storagePath = "";
            try { 
                storagePath = SimpleIoc.Default.GetInstance<IFileOperator>().GetAppStoragePath();
            }
            catch {
                storagePath = "C:\\ProgramData\\garrovan\\research";
            }
            var cs = CONNECTION_STRING_PREFIX + Path.Combine(storagePath, DATABASE_FILENAME);
            optionsBuilder.UseSqlite(cs);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            modelBuilder.Entity<UserDTO>().HasData(
                new UserDTO()
                {
                    Id = 1,
                    LoginName = "garrovan",
                    DisplayName = "garrovan User",
                    PasswordHash = "PASSWORD_HASH_PLACEHOLDER_1",
                    IsAdmin = true,
                },
                new UserDTO()
                {
                    Id = 2,
                    LoginName = "partner",
                    DisplayName = "Partner Test User",
                    PasswordHash = "PASSWORD_HASH_PLACEHOLDER_2",
                    IsAdmin = true,
                    IsDeleted = true,
                }
            );

            modelBuilder.Entity<TestDTO>().Property(e => e.SoleAddress)
                .HasConversion(
                    v => v.GetAddressBytes(),
                    bytes => new System.Net.NetworkInformation.PhysicalAddress(bytes));
            modelBuilder.Entity<TestDTO>().Property(e => e.SoleAddressSec)
                .HasConversion(
                    v => v.GetAddressBytes(),
                    bytes => new System.Net.NetworkInformation.PhysicalAddress(bytes));
        }
    }
}
