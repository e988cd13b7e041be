using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace TORDALIN.Local.Models.Migrations
{
    /// <inheritdoc />
    public partial class Init : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // BIZ_Place, SiteUser and SysSetting are created first because BIZ_MeterInfo and the
            // tables after it hold foreign keys to them. Creation follows that dependency order.
            migrationBuilder.CreateTable(
                name: "BIZ_Place",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    UserId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Remark = table.Column<string>(type: "TEXT", nullable: true),
                    Location = table.Column<string>(type: "TEXT", nullable: true),
                    SortNo = table.Column<int>(type: "INTEGER", nullable: false),
                    Price = table.Column<decimal>(type: "TEXT", precision: 18, scale: 6, nullable: true),
                    PriceUnit = table.Column<string>(type: "TEXT", nullable: true),
                    FeedInPrice = table.Column<decimal>(type: "TEXT", precision: 18, scale: 6, nullable: true),
                    ImageUrl = table.Column<string>(type: "TEXT", nullable: true),
                    AddTime = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BIZ_Place", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "SiteUser",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    UserName = table.Column<string>(type: "TEXT", nullable: true),
                    Password = table.Column<string>(type: "TEXT", nullable: true),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    FullName = table.Column<string>(type: "TEXT", nullable: true),
                    Phone = table.Column<string>(type: "TEXT", nullable: true),
                    Address = table.Column<string>(type: "TEXT", nullable: true),
                    Remark = table.Column<string>(type: "TEXT", nullable: true),
                    Lang = table.Column<string>(type: "TEXT", nullable: true),
                    TimeZoneInfoId = table.Column<string>(type: "TEXT", nullable: true),
                    LoginCount = table.Column<int>(type: "INTEGER", nullable: false),
                    LastLoginTime = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SiteUser", x => x.Id);
                });

            // The setting name is the primary key, so at most one row exists per name. Inserting
            // an existing name conflicts instead of adding a second row. SQLite does not enforce
            // the 100 length limit.
            migrationBuilder.CreateTable(
                name: "SysSetting",
                columns: table => new
                {
                    Key = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Value = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SysSetting", x => x.Key);
                });

            // ForwardToCloud is stored as INTEGER 0 or 1. Interval and MinInterval are not
            // nullable, so every insert must set them. Coefficient may be null.
            migrationBuilder.CreateTable(
                name: "BIZ_MeterInfo",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    UserId = table.Column<Guid>(type: "TEXT", nullable: false),
                    PlaceId = table.Column<Guid>(type: "TEXT", nullable: false),
                    ParentId = table.Column<Guid>(type: "TEXT", nullable: true),
                    SN = table.Column<string>(type: "TEXT", maxLength: 128, nullable: true),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Remark = table.Column<string>(type: "TEXT", nullable: true),
                    TypeId = table.Column<int>(type: "INTEGER", nullable: false),
                    UseType = table.Column<string>(type: "TEXT", nullable: true),
                    Coefficient = table.Column<int>(type: "INTEGER", nullable: true),
                    ForwardToCloud = table.Column<bool>(type: "INTEGER", nullable: false),
                    LastForwardToCloudTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Interval = table.Column<int>(type: "INTEGER", nullable: false),
                    MinInterval = table.Column<int>(type: "INTEGER", nullable: false),
                    AddTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    LastUpdateTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    LastValue = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BIZ_MeterInfo", x => x.Id);
                    // Self-referencing cascade: deleting a meter also deletes every meter whose
                    // ParentId points at it, recursively. Each of those removed meters takes its
                    // own data, energy and extension rows with it. A row with a null ParentId has
                    // no parent and is never removed through this key.
                    table.ForeignKey(
                        name: "FK_BIZ_MeterInfo_BIZ_MeterInfo_ParentId",
                        column: x => x.ParentId,
                        principalTable: "BIZ_MeterInfo",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_BIZ_MeterInfo_BIZ_Place_PlaceId",
                        column: x => x.PlaceId,
                        principalTable: "BIZ_Place",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a user cascades to that user's meters, and from there to their
                    // data, energy and extension rows.
                    table.ForeignKey(
                        name: "FK_BIZ_MeterInfo_SiteUser_UserId",
                        column: x => x.UserId,
                        principalTable: "SiteUser",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Autoincrement stops SQLite from reusing the id of a deleted row, so log ids only
            // grow.
            migrationBuilder.CreateTable(
                name: "SiteUserLog",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    UserId = table.Column<Guid>(type: "TEXT", nullable: false),
                    LoginIP = table.Column<string>(type: "TEXT", nullable: true),
                    LoginTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    TotalCount = table.Column<int>(type: "INTEGER", nullable: false),
                    Auto = table.Column<bool>(type: "INTEGER", nullable: false),
                    Lang = table.Column<string>(type: "TEXT", nullable: true),
                    Device = table.Column<string>(type: "TEXT", nullable: true),
                    OS = table.Column<string>(type: "TEXT", nullable: true),
                    Browser = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SiteUserLog", x => x.Id);
                    // Login history is removed together with its user.
                    table.ForeignKey(
                        name: "FK_SiteUserLog_SiteUser_UserId",
                        column: x => x.UserId,
                        principalTable: "SiteUser",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Status is a bool stored as INTEGER 0 or 1. LastUseTime is not nullable, so every
            // insert must supply it.
            migrationBuilder.CreateTable(
                name: "SiteUserToken",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Token = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    Status = table.Column<bool>(type: "INTEGER", nullable: false),
                    AddTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    LastUseTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    LogoutTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UseCount = table.Column<int>(type: "INTEGER", nullable: false),
                    UserId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SiteUserToken", x => x.Id);
                    // Tokens are removed together with their user.
                    table.ForeignKey(
                        name: "FK_SiteUserToken_SiteUser_UserId",
                        column: x => x.UserId,
                        principalTable: "SiteUser",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // LastResultSuccessful is not nullable, so a row that has never produced a result
            // still stores 0 here.
            migrationBuilder.CreateTable(
                name: "BIZ_Extension",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    UserId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Type = table.Column<string>(type: "TEXT", nullable: true),
                    PlaceId = table.Column<Guid>(type: "TEXT", nullable: true),
                    MeterId = table.Column<Guid>(type: "TEXT", nullable: true),
                    APIKey = table.Column<string>(type: "TEXT", nullable: true),
                    DeviceId = table.Column<string>(type: "TEXT", nullable: true),
                    Data1 = table.Column<string>(type: "TEXT", nullable: true),
                    Data2 = table.Column<string>(type: "TEXT", nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    AddTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    LastResultTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    LastResultSuccessful = table.Column<bool>(type: "INTEGER", nullable: false),
                    LastResultMessage = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BIZ_Extension", x => x.Id);
                    // MeterId and PlaceId are both optional, and each has its own cascade. An
                    // extension tied to both a place and a meter is therefore removed when either
                    // of them is deleted.
                    table.ForeignKey(
                        name: "FK_BIZ_Extension_BIZ_MeterInfo_MeterId",
                        column: x => x.MeterId,
                        principalTable: "BIZ_MeterInfo",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_BIZ_Extension_BIZ_Place_PlaceId",
                        column: x => x.PlaceId,
                        principalTable: "BIZ_Place",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // DY through GLYS are decimals stored as TEXT because SQLite has no decimal type.
            // Precision 18 with scale 6 allows up to 12 integer digits and 6 fractional digits,
            // e.g. 123456789012.123456, but SQLite does not enforce either limit. Comparisons in
            // raw SQL are textual, so "10.5" sorts before "9.2".
            migrationBuilder.CreateTable(
                name: "BIZ_MeterData",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    MeterId = table.Column<Guid>(type: "TEXT", nullable: false),
                    DY = table.Column<decimal>(type: "TEXT", precision: 18, scale: 6, nullable: true),
                    DL = table.Column<decimal>(type: "TEXT", precision: 18, scale: 6, nullable: true),
                    GL = table.Column<decimal>(type: "TEXT", precision: 18, scale: 6, nullable: true),
                    YDL = table.Column<decimal>(type: "TEXT", precision: 18, scale: 6, nullable: true),
                    KDL = table.Column<decimal>(type: "TEXT", precision: 18, scale: 6, nullable: true),
                    PL = table.Column<decimal>(type: "TEXT", precision: 18, scale: 6, nullable: true),
                    GLYS = table.Column<decimal>(type: "TEXT", precision: 18, scale: 6, nullable: true),
                    UpdateTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    RTCTime = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BIZ_MeterData", x => x.Id);
                    table.ForeignKey(
                        name: "FK_BIZ_MeterData_BIZ_MeterInfo_MeterId",
                        column: x => x.MeterId,
                        principalTable: "BIZ_MeterInfo",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Autoincrement ids, like SiteUserLog, so a deleted energy row's id is never handed
            // out again.
            migrationBuilder.CreateTable(
                name: "BIZ_MeterEnergy",
                columns: table => new
                {
                    Id = table.Column<long>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PlaceId = table.Column<Guid>(type: "TEXT", nullable: false),
                    MeterId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Energy = table.Column<decimal>(type: "TEXT", precision: 18, scale: 6, nullable: false),
                    ToGrid = table.Column<decimal>(type: "TEXT", precision: 18, scale: 6, nullable: false),
                    Time = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdateTime = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BIZ_MeterEnergy", x => x.Id);
                    table.ForeignKey(
                        name: "FK_BIZ_MeterEnergy_BIZ_MeterInfo_MeterId",
                        column: x => x.MeterId,
                        principalTable: "BIZ_MeterInfo",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Energy rows depend on both the place and the meter. Deleting a place
                    // therefore removes them along two cascade paths, directly and through the
                    // place's meters. SQLite accepts this, but some other database engines reject
                    // multiple cascade paths into one table.
                    table.ForeignKey(
                        name: "FK_BIZ_MeterEnergy_BIZ_Place_PlaceId",
                        column: x => x.PlaceId,
                        principalTable: "BIZ_Place",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Seeds the single initial account. The Id is fixed so that later model snapshots
            // match this row by key. Changing it would make the next migration delete and reinsert
            // the user, and that delete cascades to the user's meters, logs and tokens. The
            // password column gets the precomputed string exactly as given, with no transformation
            // applied here. LoginCount is 0 because that column is not nullable.
            migrationBuilder.InsertData(
                table: "SiteUser",
                columns: new[] { "Id", "Address", "Email", "FullName", "Lang", "LastLoginTime", "LoginCount", "Password", "Phone", "Remark", "TimeZoneInfoId", "UserName" },
                values: new object[] { new Guid("1c9ad659-4f83-49b9-8ac2-84c35460a7ad"), null, null, null, null, null, 0, "8c6976e5b5410415bde908bd4dee15dfb167a9c873fc4bb8a81f6f2ab448a918", null, null, null, "admin" });

            migrationBuilder.CreateIndex(
                name: "IX_BIZ_Extension_MeterId",
                table: "BIZ_Extension",
                column: "MeterId");

            migrationBuilder.CreateIndex(
                name: "IX_BIZ_Extension_PlaceId",
                table: "BIZ_Extension",
                column: "PlaceId");

            // MeterId comes first so that this index serves lookups for one meter over an RTCTime
            // range; with the columns swapped it would not narrow by meter. RTCTime is stored as
            // TEXT, so range scans follow text order. That matches time order only while every
            // value is written in the same format.
            migrationBuilder.CreateIndex(
                name: "IX_BIZ_MeterData_MeterId_RTCTime",
                table: "BIZ_MeterData",
                columns: new[] { "MeterId", "RTCTime" });

            // Same layout as the meter data index: equality on MeterId, then a range on Time. Time
            // is TEXT and relies on a consistent format to sort chronologically.
            migrationBuilder.CreateIndex(
                name: "IX_BIZ_MeterEnergy_MeterId_Time",
                table: "BIZ_MeterEnergy",
                columns: new[] { "MeterId", "Time" });

            migrationBuilder.CreateIndex(
                name: "IX_BIZ_MeterEnergy_PlaceId",
                table: "BIZ_MeterEnergy",
                column: "PlaceId");

            migrationBuilder.CreateIndex(
                name: "IX_BIZ_MeterInfo_ParentId",
                table: "BIZ_MeterInfo",
                column: "ParentId");

            migrationBuilder.CreateIndex(
                name: "IX_BIZ_MeterInfo_PlaceId",
                table: "BIZ_MeterInfo",
                column: "PlaceId");

            // Not unique, so the same serial may appear on more than one meter row. The 128 length
            // limit is not enforced by SQLite.
            migrationBuilder.CreateIndex(
                name: "IX_BIZ_MeterInfo_SN",
                table: "BIZ_MeterInfo",
                column: "SN");

            migrationBuilder.CreateIndex(
                name: "IX_BIZ_MeterInfo_UserId",
                table: "BIZ_MeterInfo",
                column: "UserId");

            migrationBuilder.CreateIndex(
                name: "IX_SiteUserLog_UserId",
                table: "SiteUserLog",
                column: "UserId");

            // This index is not unique, so the database itself allows two rows with the same
            // token. maxLength 64 is model metadata that SQLite does not enforce.
            migrationBuilder.CreateIndex(
                name: "IX_SiteUserToken_Token",
                table: "SiteUserToken",
                column: "Token");

            migrationBuilder.CreateIndex(
                name: "IX_SiteUserToken_UserId",
                table: "SiteUserToken",
                column: "UserId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops run in reverse dependency order. Tables holding foreign keys go before
            // BIZ_MeterInfo, and BIZ_MeterInfo goes before BIZ_Place and SiteUser. This way no
            // drop removes a table that a remaining table still references.
            migrationBuilder.DropTable(
                name: "BIZ_Extension");

            migrationBuilder.DropTable(
                name: "BIZ_MeterData");

            migrationBuilder.DropTable(
                name: "BIZ_MeterEnergy");

            migrationBuilder.DropTable(
                name: "SiteUserLog");

            migrationBuilder.DropTable(
                name: "SiteUserToken");

            migrationBuilder.DropTable(
                name: "SysSetting");

            migrationBuilder.DropTable(
                name: "BIZ_MeterInfo");

            migrationBuilder.DropTable(
                name: "BIZ_Place");

            migrationBuilder.DropTable(
                name: "SiteUser");
        }
    }
}
