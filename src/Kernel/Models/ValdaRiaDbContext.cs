using Microsoft.EntityFrameworkCore;

namespace valdaRia.Domain.Core.Models;

public class ValdaRiaDbContext : DbContext
{
    public DbSet<Company> Companies { get; set; }
    public DbSet<JobTask> JobTasks { get; set; }
    public DbSet<JobTaskDetail> JobTaskDetails { get; set; }
    public DbSet<SmsdeliveryReport> SmsdeliveryReports { get; set; }
}
