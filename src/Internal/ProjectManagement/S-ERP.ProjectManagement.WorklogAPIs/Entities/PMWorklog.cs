/*
 * Defines one worklog row of an application; nullable fields left null on update keep their stored
 * values.
 */
namespace SERP.ProjectManagement.Entities
{
    public class PMWorklog
    {
        public long Id { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid? RelatedObjectId { get; set; }
        public Guid? ActorUserId { get; set; }
        public string ActorUsername { get; set; }
        public int? TimeSpent { get; set; }
    }
}
