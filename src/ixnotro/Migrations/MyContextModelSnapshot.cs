/*
 * Records the Entity Framework Core model of MyContext as the migrations last saw it, so adding a
 * migration can diff the current model against it. BuildModel declares six entities (account,
 * banner, goods, group, setting and token), each with its columns, length limits, required flags
 * and primary key, mapped to a lowercase table name. account and setting use integer keys filled
 * by MySQL identity columns. banner, goods and group use string ids of up to 50 characters, and
 * token is keyed by its key column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Models;

namespace ixnotro.Migrations
{
    /// <summary>
    /// Ties this snapshot to MyContext, so migration tooling uses it for that context.
    /// </summary>
    [DbContext(typeof(MyContext))]
    class MyContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            // The model-wide annotation makes identity columns the default MySQL value strategy;
            // ProductVersion records the EF Core version that wrote the snapshot.
            modelBuilder
                .HasAnnotation("MySql:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.MySqlValueGenerationStrategy.IdentityColumn)
                .HasAnnotation("ProductVersion", "2.0.1-rtm-125");

            modelBuilder.Entity("Models.Account", b =>
                {
                    // Integer id filled by the database on insert through an identity column.
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("MySql:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.MySqlValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("avatar")
                        .HasMaxLength(512);

                    b.Property<long>("jointime");

                    b.Property<long>("loginlast");

                    b.Property<string>("mobile")
                        .HasMaxLength(50);

                    b.Property<string>("nickname")
                        .HasMaxLength(50);

                    b.Property<string>("openid")
                        .HasMaxLength(100);

                    b.Property<string>("sessionkey")
                        .HasMaxLength(128);

                    // wkey is required on every entity except token, where it may be null.
                    b.Property<string>("wkey")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("id");

                    b.ToTable("account");
                });

            modelBuilder.Entity("Models.Banner", b =>
                {
                    // String ids are marked ValueGeneratedOnAdd, yet the controller sets banner,
                    // goods and group ids itself with MyContext.NewId before adding them.
                    b.Property<string>("id")
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(50);

                    b.Property<string>("action")
                        .IsRequired()
                        .HasMaxLength(150);

                    b.Property<long>("create");

                    // images is required and limited to 1000 characters, so the storage form
                    // written by ConvertUrlToStorage must fit within that limit.
                    b.Property<string>("images")
                        .IsRequired()
                        .HasMaxLength(1000);

                    b.Property<int>("position");

                    b.Property<int>("sort");

                    b.Property<int>("state");

                    b.Property<string>("title")
                        .IsRequired()
                        .HasMaxLength(150);

                    b.Property<string>("wkey")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("id");

                    b.ToTable("banner");
                });

            modelBuilder.Entity("Models.Goods", b =>
                {
                    b.Property<string>("id")
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(50);

                    b.Property<string>("barcode")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("brand")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("category")
                        .IsRequired()
                        .HasMaxLength(150);

                    // content is required with no length limit, unlike the other goods text
                    // columns.
                    b.Property<string>("content")
                        .IsRequired();

                    b.Property<string>("customno")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.Property<string>("images")
                        .IsRequired()
                        .HasMaxLength(1000);

                    b.Property<string>("name")
                        .IsRequired()
                        .HasMaxLength(150);
                    
                    // owner is required; the controller sets it to an empty string for new goods.
                    b.Property<string>("owner")
                        .IsRequired()
                        .HasMaxLength(50);

                    // price is a double; the controller formats it with two decimals when reading.
                    b.Property<double>("price");

                    b.Property<int>("state");

                    b.Property<string>("tags")
                        .IsRequired()
                        .HasMaxLength(100);

                    // update holds a Unix time as a long, as written by DateTools.GetUnix.
                    b.Property<long>("update");

                    b.Property<int>("weight");

                    b.Property<string>("wkey")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("id");

                    b.ToTable("goods");
                });

            modelBuilder.Entity("Models.Group", b =>
                {
                    b.Property<string>("id")
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(50);

                    b.Property<string>("gid")
                        .HasMaxLength(100);

                    // Unlike goods, group name is optional at the database level; the controller
                    // still rejects an empty name before saving.
                    b.Property<string>("name")
                        .HasMaxLength(100);

                    b.Property<int>("sort");

                    b.Property<string>("wkey")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("id");

                    b.ToTable("group");
                });

            modelBuilder.Entity("Models.Setting", b =>
                {
                    // Settings use an integer identity id, with key and value strings stored per
                    // wkey.
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasAnnotation("MySql:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.MySqlValueGenerationStrategy.IdentityColumn);

                    b.Property<string>("description")
                        .HasMaxLength(500);

                    b.Property<string>("key")
                        .HasMaxLength(100);

                    b.Property<string>("value")
                        .HasMaxLength(512);

                    b.Property<string>("wkey")
                        .IsRequired()
                        .HasMaxLength(50);

                    b.HasKey("id");

                    b.ToTable("setting");
                });

            modelBuilder.Entity("Models.Token", b =>
                {
                    // token uses its key column, up to 50 characters, as the primary key instead
                    // of an id.
                    b.Property<string>("key")
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(50);

                    b.Property<int>("https");

                    b.Property<string>("token")
                        .HasMaxLength(1000);

                    b.Property<long>("update");

                    b.Property<string>("wkey")
                        .HasMaxLength(50);

                    b.HasKey("key");

                    b.ToTable("token");
                });
#pragma warning restore 612, 618
        }
    }
}
