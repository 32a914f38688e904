/*
 * Reads and writes PMWorklog rows through WorklogDbContext, and every query also matches the
 * caller's applicationId. GetAllAsync filters, sorts by a named property and pages. SaveAsync
 * inserts when no row with that id exists for the application, and otherwise merges the non-null
 * values into the stored row. DeleteManyAsync removes the matching rows and returns them.
 */
using Microsoft.EntityFrameworkCore;
using SERP.Framework.Common;
using SERP.Framework.Common.Responses;
using SERP.ProjectManagement.Business.Models;
using SERP.ProjectManagement.Entities;

namespace SERP.ProjectManagement.Business
{
    public interface IWorklogService
    {
        Task<ResponsePagination<PMWorklog>> GetAllAsync(Guid applicationId, WorklogQueryModel query);
        Task<PMWorklog> FindAsync(Guid applicationId, long id);
        Task<ResponseObject<PMWorklog>> SaveAsync(Guid applicationId, PMWorklog worklog, RequestUser user);
        Task<List<PMWorklog>> DeleteManyAsync(Guid applicationId, long[] ids, RequestUser user);
    }

    public class WorklogDbContext : DbContext
    {
        public WorklogDbContext(DbContextOptions<WorklogDbContext> options) : base(options)
        {
        }

        public DbSet<PMWorklog> Worklogs { get; set; }
    }

    public class WorklogService : IWorklogService
    {
        private readonly WorklogDbContext _dbContext;

        public WorklogService(WorklogDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<ResponsePagination<PMWorklog>> GetAllAsync(Guid applicationId, WorklogQueryModel query)
        {
            // Each filter is skipped when its query value is empty, so a query with no filters
            // lists every worklog of the application.
            var worklogs = _dbContext.Worklogs.Where(x => x.ApplicationId == applicationId
                && (query.RelatedObjectId == Guid.Empty || x.RelatedObjectId == query.RelatedObjectId)
                && (query.ActorUserIds.Count == 0 || query.ActorUserIds.Contains(x.ActorUserId.Value))
                && (query.ActorUsernames.Count == 0 || query.ActorUsernames.Contains(x.ActorUsername)));
            // Sort text is a property name with an optional sign, and no sort means newest Id
            // first.
            var sort = query.Sort ?? "-Id";
            var property = sort.TrimStart('+', '-', ' ');
            // A leading '-' gives descending order, and '+' or no sign gives ascending; for
            // example "+TimeSpent" sorts by TimeSpent ascending.
            var sorted = sort.StartsWith('-') ? worklogs.OrderByDescending(x => EF.Property<object>(x, property)) : worklogs.OrderBy(x => EF.Property<object>(x, property));
            var pageSize = query.PageSize ?? 20;
            // Pages start at 1. Page 2 with size 1 skips 1 row and takes 1, and with no page or
            // size given it skips 0 and takes 20.
            var data = await sorted.Skip(((query.CurrentPage ?? 1) - 1) * pageSize).Take(pageSize).ToListAsync();
            // The count runs on the filtered query before paging, so TotalCount covers all pages.
            return new ResponsePagination<PMWorklog>(data, await worklogs.CountAsync());
        }

        public Task<PMWorklog> FindAsync(Guid applicationId, long id)
        {
            return _dbContext.Worklogs.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
        }

        public async Task<ResponseObject<PMWorklog>> SaveAsync(Guid applicationId, PMWorklog worklog, RequestUser user)
        {
            worklog.ApplicationId = applicationId;
            // The lookup is scoped to applicationId, so an id that belongs to another application
            // is treated as a new row.
            var stored = await FindAsync(applicationId, worklog.Id);
            if (stored == null)
            {
                // Only a new row takes the caller as actor, and only where the body leaves these
                // fields null.
                worklog.ActorUserId ??= user.UserId;
                worklog.ActorUsername ??= user.UserName;
                _dbContext.Worklogs.Add(worklog);
            }
            else
            {
                // Copies onto the tracked stored row, so null fields in the request keep their
                // stored values, and the changes are saved below.
                AutoMapperUtils.GetIgnoreNullMapper<PMWorklog, PMWorklog>().Map(worklog, stored);
            }
            await _dbContext.SaveChangesAsync();
            // Returns the tracked row, so an update responds with the merged values rather than
            // the partial input.
            return new ResponseObject<PMWorklog>(stored ?? worklog);
        }

        public async Task<List<PMWorklog>> DeleteManyAsync(Guid applicationId, long[] ids, RequestUser user)
        {
            // Ids with no row in this application are skipped without error, and an empty array
            // deletes nothing and returns an empty list.
            var worklogs = await _dbContext.Worklogs.Where(x => x.ApplicationId == applicationId && ids.Contains(x.Id)).ToListAsync();
            _dbContext.Worklogs.RemoveRange(worklogs);
            await _dbContext.SaveChangesAsync();
            return worklogs;
        }
    }
}
