/*
 * Holds list filters, sort text and paging for WorklogService.GetAllAsync, where Guid.Empty or an
 * empty list means no filter on that field.
 */
namespace SERP.ProjectManagement.Business.Models
{
    public class WorklogQueryModel
    {
        public string Sort { get; set; }
        public int? PageSize { get; set; }
        public int? CurrentPage { get; set; }
        public Guid RelatedObjectId { get; set; }
        public List<Guid> ActorUserIds { get; set; } = new();
        public List<string> ActorUsernames { get; set; } = new();
    }
}
