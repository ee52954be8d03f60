/*
 * Builds the shop's six MySQL tables and drops them again on Down. Every table has a wkey column
 * of up to 50 characters that ties a row to its tenant. Only account and setting get
 * database-generated ids. Banner, goods and group take string ids of up to 50 characters from the
 * application, and token is keyed by its own key column. No foreign keys join the tables.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Models;

namespace ixnotro.Migrations
{
    /// <summary>
    /// Creates the six tables as MyContextModelSnapshot describes them.
    /// </summary>
    [DbContext(typeof(MyContext))]
    [Migration("20180101000000_Initial")]
    public partial class Initial : Migration
    {
        /// <summary>
        /// Creates the tables one by one, and each constraints lambda names its primary key PK_
        /// followed by the table name.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The id is an auto-increment column (MySql IdentityColumn), so inserts leave it out.
            // jointime and loginlast are required longs, while the profile and session fields
            // (avatar, mobile, nickname, openid, sessionkey) may be null.
            migrationBuilder.CreateTable(
                name: "account",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false).Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    avatar = table.Column<string>(maxLength: 512, nullable: true),
                    jointime = table.Column<long>(nullable: false),
                    loginlast = table.Column<long>(nullable: false),
                    mobile = table.Column<string>(maxLength: 50, nullable: true),
                    nickname = table.Column<string>(maxLength: 50, nullable: true),
                    openid = table.Column<string>(maxLength: 100, nullable: true),
                    sessionkey = table.Column<string>(maxLength: 128, nullable: true),
                    wkey = table.Column<string>(maxLength: 50, nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_account", x => x.id));

            // There is no value-generation annotation on this id, so each banner must arrive with
            // its own id. Every column is required, so a null title or images value fails the
            // insert.
            migrationBuilder.CreateTable(
                name: "banner",
                columns: table => new
                {
                    id = table.Column<string>(maxLength: 50, nullable: false),
                    action = table.Column<string>(maxLength: 150, nullable: false),
                    create = table.Column<long>(nullable: false),
                    images = table.Column<string>(maxLength: 1000, nullable: false),
                    position = table.Column<int>(nullable: false),
                    sort = table.Column<int>(nullable: false),
                    state = table.Column<int>(nullable: false),
                    title = table.Column<string>(maxLength: 150, nullable: false),
                    wkey = table.Column<string>(maxLength: 50, nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_banner", x => x.id));

            // content has no maxLength and so gets an unbounded text type, unlike the other
            // strings. price is stored as a double, and, as with banner, every column is required.
            migrationBuilder.CreateTable(
                name: "goods",
                columns: table => new
                {
                    id = table.Column<string>(maxLength: 50, nullable: false),
                    barcode = table.Column<string>(maxLength: 50, nullable: false),
                    brand = table.Column<string>(maxLength: 50, nullable: false),
                    category = table.Column<string>(maxLength: 150, nullable: false),
                    content = table.Column<string>(nullable: false),
                    customno = table.Column<string>(maxLength: 50, nullable: false),
                    images = table.Column<string>(maxLength: 1000, nullable: false),
                    name = table.Column<string>(maxLength: 150, nullable: false),
                    owner = table.Column<string>(maxLength: 50, nullable: false),
                    price = table.Column<double>(nullable: false),
                    state = table.Column<int>(nullable: false),
                    tags = table.Column<string>(maxLength: 100, nullable: false),
                    update = table.Column<long>(nullable: false),
                    weight = table.Column<int>(nullable: false),
                    wkey = table.Column<string>(maxLength: 50, nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_goods", x => x.id));

            // Only id, sort and wkey are required; gid and name may be null in this table.
            migrationBuilder.CreateTable(
                name: "group",
                columns: table => new
                {
                    id = table.Column<string>(maxLength: 50, nullable: false),
                    gid = table.Column<string>(maxLength: 100, nullable: true),
                    name = table.Column<string>(maxLength: 100, nullable: true),
                    sort = table.Column<int>(nullable: false),
                    wkey = table.Column<string>(maxLength: 50, nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_group", x => x.id));

            // The id is generated the same way as account's. key and value are free strings that
            // may be null.
            migrationBuilder.CreateTable(
                name: "setting",
                columns: table => new
                {
                    id = table.Column<int>(nullable: false).Annotation("MySql:ValueGenerationStrategy", MySqlValueGenerationStrategy.IdentityColumn),
                    description = table.Column<string>(maxLength: 500, nullable: true),
                    key = table.Column<string>(maxLength: 100, nullable: true),
                    value = table.Column<string>(maxLength: 512, nullable: true),
                    wkey = table.Column<string>(maxLength: 50, nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_setting", x => x.id));

            // The primary key is the key column rather than an id. This is the only table where
            // wkey may be null, and the token column holds up to 1000 characters.
            migrationBuilder.CreateTable(
                name: "token",
                columns: table => new
                {
                    key = table.Column<string>(maxLength: 50, nullable: false),
                    https = table.Column<int>(nullable: false),
                    token = table.Column<string>(maxLength: 1000, nullable: true),
                    update = table.Column<long>(nullable: false),
                    wkey = table.Column<string>(maxLength: 50, nullable: true)
                },
                constraints: table => table.PrimaryKey("PK_token", x => x.key));
        }

        /// <summary>
        /// Drops all six tables. Since no table references another, the order of the drops does not
        /// matter.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            foreach (var table in new[] { "account", "banner", "goods", "group", "setting", "token" })
            {
                migrationBuilder.DropTable(name: table);
            }
        }
    }
}
