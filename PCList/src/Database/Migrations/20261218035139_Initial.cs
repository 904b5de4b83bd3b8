/*
 * Builds the first SQLite database schema: Up creates nine tables and four indexes, and Down drops
 * the same nine tables. GroupRules and NetworkRanges are the only tables with foreign keys, and
 * both point at Groups.DBID, so Groups is created before them and Down removes them before Groups.
 * The other tables are linked only by integer id columns that the database does not check. Column
 * types follow the SQLite provider's storage: integers and booleans as INTEGER, and strings, dates
 * and decimals as TEXT.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace drarenix.PCList.Database.Migrations
{
    /// <inheritdoc />
    public partial class Initial : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each DBID uses SQLite AUTOINCREMENT, so an id taken by a deleted row is not handed
            // out again. The three date columns are non-null TEXT, so every credential row needs
            // values for Created, LastChange and LastUse.
            migrationBuilder.CreateTable(
                name: "Credentials",
                columns: table => new
                {
                    DBID = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: false),
                    CredentialType = table.Column<int>(type: "INTEGER", nullable: false),
                    Username = table.Column<string>(type: "TEXT", nullable: false),
                    Password = table.Column<string>(type: "TEXT", nullable: false),
                    Domain = table.Column<string>(type: "TEXT", nullable: false),
                    Created = table.Column<DateTime>(type: "TEXT", nullable: false),
                    LastChange = table.Column<DateTime>(type: "TEXT", nullable: false),
                    LastUse = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Credentials", x => x.DBID);
                });

            // PluginId is the only nullable column here. SortOrder and ListColumnWidth are plain
            // integers, and the schema sets no range for either.
            migrationBuilder.CreateTable(
                name: "CustomPropertyDefinitions",
                columns: table => new
                {
                    DBID = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    DisplayName = table.Column<string>(type: "TEXT", nullable: false),
                    DataType = table.Column<int>(type: "INTEGER", nullable: false),
                    SelectOptions = table.Column<string>(type: "TEXT", nullable: false),
                    ShowInList = table.Column<bool>(type: "INTEGER", nullable: false),
                    ListColumnWidth = table.Column<int>(type: "INTEGER", nullable: false),
                    PluginId = table.Column<string>(type: "TEXT", nullable: true),
                    SortOrder = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CustomPropertyDefinitions", x => x.DBID);
                });

            // DeviceId and PropertyId have no foreign keys. The database therefore accepts ids
            // that match no KnownDevices or CustomPropertyDefinitions row, and it keeps value rows
            // in place when those rows are deleted.
            migrationBuilder.CreateTable(
                name: "CustomPropertyValues",
                columns: table => new
                {
                    DBID = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    DeviceId = table.Column<int>(type: "INTEGER", nullable: false),
                    PropertyId = table.Column<int>(type: "INTEGER", nullable: false),
                    Value = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CustomPropertyValues", x => x.DBID);
                });

            migrationBuilder.CreateTable(
                name: "GroupMemberships",
                columns: table => new
                {
                    GroupID = table.Column<int>(type: "INTEGER", nullable: false),
                    DeviceID = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key over GroupID and DeviceID lets a device join a given group
                    // at most once. For example, a second insert of (3, 7) fails, while (3, 8) and
                    // (4, 7) are accepted. The table has no DBID column of its own.
                    table.PrimaryKey("PK_GroupMemberships", x => new { x.GroupID, x.DeviceID });
                });

            // NetworkAdapterName, DNSServer, DNSDomain and SnmpCommunity are nullable, so a group
            // row needs only Name, Description and GroupType.
            migrationBuilder.CreateTable(
                name: "Groups",
                columns: table => new
                {
                    DBID = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: false),
                    GroupType = table.Column<int>(type: "INTEGER", nullable: false),
                    NetworkAdapterName = table.Column<string>(type: "TEXT", nullable: true),
                    DNSServer = table.Column<string>(type: "TEXT", nullable: true),
                    DNSDomain = table.Column<string>(type: "TEXT", nullable: true),
                    SnmpCommunity = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Groups", x => x.DBID);
                });

            // Only DNSDomain, SnmpCommunityOverride and OpenPortsLastUpdated may be null here.
            // OpenPorts itself is required, so a device with no scanned ports still needs a string
            // in that column.
            migrationBuilder.CreateTable(
                name: "KnownDevices",
                columns: table => new
                {
                    DBID = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: false),
                    MACAddress = table.Column<string>(type: "TEXT", nullable: false),
                    IPAddress = table.Column<string>(type: "TEXT", nullable: false),
                    DeviceType = table.Column<int>(type: "INTEGER", nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    AliveCheckMethod = table.Column<int>(type: "INTEGER", nullable: false),
                    AccessTools = table.Column<int>(type: "INTEGER", nullable: false),
                    Manufacturer = table.Column<string>(type: "TEXT", nullable: false),
                    MACAddressLastUpdated = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ManufacturerLastUpdated = table.Column<DateTime>(type: "TEXT", nullable: false),
                    LastSeen = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FirstSeen = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DNSDomain = table.Column<string>(type: "TEXT", nullable: true),
                    SnmpCommunityOverride = table.Column<string>(type: "TEXT", nullable: true),
                    OpenPorts = table.Column<string>(type: "TEXT", nullable: false),
                    OpenPortsLastUpdated = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_KnownDevices", x => x.DBID);
                });

            // Settings uses ID as its key rather than DBID. NumValue is a decimal that the SQLite
            // provider writes as TEXT. Name has no unique index, so the schema allows two rows
            // with the same name.
            migrationBuilder.CreateTable(
                name: "Settings",
                columns: table => new
                {
                    ID = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Value = table.Column<string>(type: "TEXT", nullable: false),
                    NumValue = table.Column<decimal>(type: "TEXT", nullable: false),
                    Type = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Settings", x => x.ID);
                });

            // CustomPropertyId is nullable and, unlike GroupId, has no foreign key. Negate is a
            // boolean stored as INTEGER 0 or 1.
            migrationBuilder.CreateTable(
                name: "GroupRules",
                columns: table => new
                {
                    DBID = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    GroupId = table.Column<int>(type: "INTEGER", nullable: false),
                    Field = table.Column<int>(type: "INTEGER", nullable: false),
                    Operator = table.Column<int>(type: "INTEGER", nullable: false),
                    Value = table.Column<string>(type: "TEXT", nullable: false),
                    CustomPropertyId = table.Column<int>(type: "INTEGER", nullable: true),
                    Negate = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GroupRules", x => x.DBID);
                    // With Cascade, deleting a Groups row also deletes every GroupRules row whose
                    // GroupId equals that group's DBID. When SQLite foreign key enforcement is on,
                    // inserting a rule for a GroupId that has no group is rejected.
                    table.ForeignKey(
                        name: "FK_GroupRules_Groups_GroupId",
                        column: x => x.GroupId,
                        principalTable: "Groups",
                        principalColumn: "DBID",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "NetworkRanges",
                columns: table => new
                {
                    DBID = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    GroupId = table.Column<int>(type: "INTEGER", nullable: false),
                    StartIP = table.Column<string>(type: "TEXT", nullable: false),
                    EndIP = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_NetworkRanges", x => x.DBID);
                    table.ForeignKey(
                        name: "FK_NetworkRanges_Groups_GroupId",
                        column: x => x.GroupId,
                        principalTable: "Groups",
                        principalColumn: "DBID",
                        onDelete: ReferentialAction.Cascade);
                });

            // This unique index allows at most one value per device and property. A second row
            // with DeviceId 5 and PropertyId 2 fails on insert, so a change has to update the
            // existing row.
            migrationBuilder.CreateIndex(
                name: "IX_CustomPropertyValues_DeviceId_PropertyId",
                table: "CustomPropertyValues",
                columns: new[] { "DeviceId", "PropertyId" },
                unique: true);

            // Indexing GroupId lets lookups of a group's rules, and the cascade delete from
            // Groups, find the child rows without scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_GroupRules_GroupId",
                table: "GroupRules",
                column: "GroupId");

            // The index is not unique, so it does not stop duplicate devices. Name is the leading
            // column, so a lookup by Name, or by Name with IPAddress, can use it. A lookup by
            // IPAddress or MACAddress alone cannot seek on it.
            migrationBuilder.CreateIndex(
                name: "IX_KnownDevices_Name_IPAddress_MACAddress",
                table: "KnownDevices",
                columns: new[] { "Name", "IPAddress", "MACAddress" });

            // Serves the same purpose for NetworkRanges as the GroupRules index does for rules.
            migrationBuilder.CreateIndex(
                name: "IX_NetworkRanges_GroupId",
                table: "NetworkRanges",
                column: "GroupId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Tables without foreign keys can be dropped in any order. Dropping a table also
            // removes its indexes, so Down needs no DropIndex calls.
            migrationBuilder.DropTable(
                name: "Credentials");

            migrationBuilder.DropTable(
                name: "CustomPropertyDefinitions");

            migrationBuilder.DropTable(
                name: "CustomPropertyValues");

            migrationBuilder.DropTable(
                name: "GroupMemberships");

            migrationBuilder.DropTable(
                name: "GroupRules");

            migrationBuilder.DropTable(
                name: "KnownDevices");

            migrationBuilder.DropTable(
                name: "NetworkRanges");

            migrationBuilder.DropTable(
                name: "Settings");

            // Groups is dropped last, after GroupRules and NetworkRanges, because their foreign
            // keys still reference it until those tables are gone.
            migrationBuilder.DropTable(
                name: "Groups");
        }
    }
}
