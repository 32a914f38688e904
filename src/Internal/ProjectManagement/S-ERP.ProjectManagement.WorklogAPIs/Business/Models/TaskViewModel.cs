/*
 * An empty model class with no members to read or set.
 */
namespace SERP.ProjectManagement.Business.Models
{
    public class TaskViewModel
    {
    }
}
