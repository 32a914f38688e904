/*
 * Registers controllers, API versioning, an SQLite WorklogDbContext and a scoped IWorklogService.
 */
using Microsoft.EntityFrameworkCore;
using SERP.ProjectManagement.Business;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddApiVersioning();
builder.Services.AddDbContext<WorklogDbContext>(options => options.UseSqlite(builder.Configuration.GetConnectionString("Worklog")));
builder.Services.AddScoped<IWorklogService, WorklogService>();

var app = builder.Build();
using var scope = app.Services.CreateScope();
// The schema is created if missing before requests are served.
scope.ServiceProvider.GetRequiredService<WorklogDbContext>().Database.EnsureCreated();
app.MapControllers();
app.Run();
