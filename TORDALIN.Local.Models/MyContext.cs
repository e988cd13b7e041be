using TORDALIN.Local.Models.BLL;
using TORDALIN.Local.Models.Site;
using TORDALIN.Local.Models.Sys;
using Microsoft.EntityFrameworkCore;
using System;

namespace TORDALIN.Local.Models
{
    /// <summary>
    /// The program's database, on SQLite or MySQL as Startup configures it. Each table is named
    /// as its DbSet.
    /// </summary>
    public class MyContext : DbContext
    {
        /// <summary>
        /// Id of the seeded first user.
        /// </summary>
        private static readonly Guid _adminId = new Guid("1c9ad659-4f83-49b9-8ac2-84c35460a7ad");

        /// <summary>
        /// Builds the context from the options Startup configures.
        /// </summary>
        public MyContext(DbContextOptions<MyContext> options) : base(options)
        {
        }

        /// <summary>
        /// Site users.
        /// </summary>
        public DbSet<SiteUser> SiteUser { get; set; }

        /// <summary>
        /// Logins of the site users.
        /// </summary>
        public DbSet<SiteUserLog> SiteUserLog { get; set; }

        /// <summary>
        /// Access tokens of the site users.
        /// </summary>
        public DbSet<SiteUserToken> SiteUserToken { get; set; }

        /// <summary>
        /// Places.
        /// </summary>
        public DbSet<BIZ_Place> BIZ_Place { get; set; }

        /// <summary>
        /// Meters and sub-meters.
        /// </summary>
        public DbSet<BIZ_MeterInfo> BIZ_MeterInfo { get; set; }

        /// <summary>
        /// Uploaded readings.
        /// </summary>
        public DbSet<BIZ_MeterData> BIZ_MeterData { get; set; }

        /// <summary>
        /// Hourly energy per meter.
        /// </summary>
        public DbSet<BIZ_MeterEnergy> BIZ_MeterEnergy { get; set; }

        /// <summary>
        /// Links to outside services.
        /// </summary>
        public DbSet<BIZ_Extension> BIZ_Extension { get; set; }

        /// <summary>
        /// System settings.
        /// </summary>
        public DbSet<SysSetting> SysSetting { get; set; }

        /// <summary>
        /// Stores every decimal with 18 digits, 6 of them after the point.
        /// </summary>
        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            configurationBuilder.Properties<decimal>().HavePrecision(18, 6);
        }

        /// <summary>
        /// Relations, cascades, keys and the first user.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<SiteUser>(e =>
            {
                e.HasMany(o => o.SiteUserLogList).WithOne().HasForeignKey(o => o.UserId).OnDelete(DeleteBehavior.Cascade);
                e.HasMany(o => o.SiteUserTokenList).WithOne(o => o.SiteUser).HasForeignKey(o => o.UserId).OnDelete(DeleteBehavior.Cascade);
                e.HasMany(o => o.BIZ_MeterInfoList).WithOne().HasForeignKey(o => o.UserId).OnDelete(DeleteBehavior.Cascade);

                // The program has no sign-up: the first user is admin/admin, the password stored
                // as the lower-case hex SHA-256 the callers compare with.
                e.HasData(new SiteUser
                {
                    Id = _adminId,
                    UserName = "admin",
                    Password = "8c6976e5b5410415bde908bd4dee15dfb167a9c873fc4bb8a81f6f2ab448a918",
                    LoginCount = 0,
                });
            });

            modelBuilder.Entity<SiteUserToken>(e =>
            {
                e.Property(o => o.Token).HasMaxLength(64);
                e.HasIndex(o => o.Token);
            });

            modelBuilder.Entity<BIZ_Place>(e =>
            {
                e.HasMany(o => o.BIZ_MeterInfoList).WithOne(o => o.BIZ_Place).HasForeignKey(o => o.PlaceId).OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<BIZ_MeterInfo>(e =>
            {
                // Deleting a three-phase meter deletes its sub-meters.
                e.HasMany(o => o.Subs).WithOne().HasForeignKey(o => o.ParentId).OnDelete(DeleteBehavior.Cascade);
                e.Property(o => o.SN).HasMaxLength(128);
                e.HasIndex(o => o.SN);
            });

            modelBuilder.Entity<BIZ_MeterData>(e =>
            {
                e.HasOne(o => o.BIZ_MeterInfo).WithMany().HasForeignKey(o => o.MeterId).OnDelete(DeleteBehavior.Cascade);
                e.HasIndex(o => new { o.MeterId, o.RTCTime });
            });

            modelBuilder.Entity<BIZ_MeterEnergy>(e =>
            {
                e.HasOne(o => o.BIZ_MeterInfo).WithMany().HasForeignKey(o => o.MeterId).OnDelete(DeleteBehavior.Cascade);
                e.HasOne<BIZ_Place>().WithMany().HasForeignKey(o => o.PlaceId).OnDelete(DeleteBehavior.Cascade);
                e.HasIndex(o => new { o.MeterId, o.Time });
            });

            modelBuilder.Entity<BIZ_Extension>(e =>
            {
                e.HasOne<BIZ_Place>().WithMany().HasForeignKey(o => o.PlaceId).OnDelete(DeleteBehavior.Cascade);
                e.HasOne<BIZ_MeterInfo>().WithMany().HasForeignKey(o => o.MeterId).OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity<SysSetting>(e =>
            {
                e.HasKey(o => o.Key);
                e.Property(o => o.Key).HasMaxLength(100);
            });
        }
    }
}
