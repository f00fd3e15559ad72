/*
 * Maps the tables onto entity classes with EF Core, one DbSet each; OnModelCreating declares the
 * keys convention cannot find. Config, EmailDeliveryReport, SmsdeliveryReport, TimelineHistory,
 * WebHookActivity and WebhookConfiguration are absent there because each has a property named Id,
 * which EF Core takes as the key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;

namespace valdaRia.Domain.Core.Models;

public class ValdaRiaDbContext : DbContext
{
    public ValdaRiaDbContext(DbContextOptions<ValdaRiaDbContext> options) : base(options)
    {
    }

    public DbSet<Company> Companies { get; set; }
    public DbSet<CompanyProfile> CompanyProfiles { get; set; }
    public DbSet<Config> Configs { get; set; }
    public DbSet<CpaSetting> CpaSettings { get; set; }
    public DbSet<EmailDeliveryReport> EmailDeliveryReports { get; set; }
    public DbSet<JobTask> JobTasks { get; set; }
    public DbSet<JobTaskDetail> JobTaskDetails { get; set; }
    public DbSet<Product> Products { get; set; }
    public DbSet<SmsdeliveryReport> SmsdeliveryReports { get; set; }
    public DbSet<TimelineHistory> TimelineHistories { get; set; }
    public DbSet<TraderRegistration> TraderRegistrations { get; set; }
    public DbSet<UserAuthorization> UserAuthorizations { get; set; }
    public DbSet<WebHookActivity> WebHookActivities { get; set; }
    public DbSet<WebhookConfiguration> WebhookConfigurations { get; set; }

    /// <summary>
    /// Columns are nullable as in the scaffolded schema, whatever the entities' annotations say.
    /// </summary>
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        configurationBuilder.Conventions.Remove<NonNullableReferencePropertyConvention>();
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Company has no Id or CompanyId property, so without this line EF Core would reject the
        // model for lacking a key.
        modelBuilder.Entity<Company>().HasKey(it => it.CompanyCode);
        // Composite key: one row per GUID and company code pair, and the members' order sets the
        // key column order.
        modelBuilder.Entity<CompanyProfile>().HasKey(it => new { it.MainCompanyGuid, it.CompanyCode });
        modelBuilder.Entity<CpaSetting>().HasKey(it => it.IndustryCode);
        modelBuilder.Entity<JobTask>().HasKey(it => it.EtaxNo);
        // A document number is unique only within one EtaxNo, so lookups must pass both parts.
        modelBuilder.Entity<JobTaskDetail>().HasKey(it => new { it.EtaxNo, it.DocumentNo });
        modelBuilder.Entity<Product>().HasKey(it => new { it.CompanyCode, it.ProductCode, it.TemplateNo });
        modelBuilder.Entity<TraderRegistration>().HasKey(it => it.TaxId);
        // ProductCode stays outside the key, so a user holds one product code per section name.
        modelBuilder.Entity<UserAuthorization>().HasKey(it => new { it.UserId, it.SectionName });
    }
}
