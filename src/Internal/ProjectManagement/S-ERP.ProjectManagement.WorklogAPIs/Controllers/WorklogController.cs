/*
 * Exposes HTTP endpoints for listing, creating, updating and deleting worklogs by delegating to
 * IWorklogService. Every action runs its body through the base class's ExecuteFunction, which
 * hands in the current user and an optional application id. Each action uses that id when present
 * and otherwise the user's own ApplicationId. The list actions build a WorklogQueryModel from the
 * filter JSON and then overlay it with query-string values, while update and delete look up the
 * record in the same application before changing it.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SERP.ProjectManagement.Entities;
using Microsoft.Extensions.Logging;
using SERP.Framework.ApiUtils.Controllers;
using SERP.Framework.Common;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using SERP.ProjectManagement.Business.Models;
using SERP.ProjectManagement.Business;
using SERP.Framework.Common.Exceptions;
using SERP.Framework.Common.Responses;

namespace S_ERP.ProjectManagement.WorklogAPIs.Controllers
{
    /// <summary>
    /// Requests to this controller resolve under a versioned prefix, for example /v1.0/worklogs for
    /// version 1.0.
    /// </summary>
    [ApiVersion("1.0")]
    [Route("v{api-version:apiVersion}/worklogs")]
    [ApiController]
    public class WorklogController : ApiControllerBase
    {
        private readonly IWorklogService _worklogService;
        /// <summary>
        /// The logger goes to the base class; only the service is kept here.
        /// </summary>
        public WorklogController(IWorklogService worklogService, ILogger<WorklogController> logger) : base(logger)
        {
            _worklogService = worklogService;
        }

        #region Get Worklog
        /// <summary>
        /// Get List Worklog
        /// </summary>
        /// <returns>List Object</returns>
        [HttpGet]
        [ProducesResponseType(typeof(ResponsePagination<PMWorklog>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetAll([FromQuery]Guid relatedId,  [FromQuery]List<Guid> actorUserId, [FromQuery]List<string> actorUsername, [FromQuery] int? page = 1, [FromQuery] int? size = 20, [FromQuery] string sort = "", [FromQuery] string filter = "{}")
        {
            return await ExecuteFunction(async (user, appId) =>
            {
                // Property matching is case-sensitive, so filter keys must use the model's exact
                // property casing or they are ignored. The default "{}" yields a model with
                // default values, and malformed JSON makes the deserializer throw.
                var query = JsonSerializer.Deserialize<WorklogQueryModel>(filter, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = false
                });
                // A blank sort keeps whatever Sort the filter JSON supplied.
                if (!string.IsNullOrWhiteSpace(sort))
                {
                    query.Sort = sort;
                }
                // Because page and size default to 1 and 20, they replace paging from the filter
                // JSON unless binding leaves them null. For example, filter {"PageSize":50} with
                // no size parameter still ends with PageSize 20.
                if (size.HasValue)
                {
                    query.PageSize = size;
                }
                if (page.HasValue)
                {
                    query.CurrentPage = page;
                }
                // These three values are assigned unconditionally, so they replace any
                // related-object or actor values that came from the filter JSON.
                query.RelatedObjectId = relatedId;
                query.ActorUserIds = actorUserId;
                query.ActorUsernames = actorUsername;

                // The application id from ExecuteFunction takes priority, and the user's
                // ApplicationId is only the fallback.
                var result = await _worklogService.GetAllAsync(appId ?? user.ApplicationId, query);
                return result;
            });
        }

        /// <summary>
        /// Get Worklog by relatedId
        /// </summary>
        /// <returns>List Object</returns>
        [HttpGet("/v{api-version:apiVersion}/tasks/{relatedId}/worklogs")]
        [ProducesResponseType(typeof(ResponsePagination<PMWorklog>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetByRelatedId(Guid relatedId, [FromQuery] int? page = 1, [FromQuery] int? size = 20, [FromQuery] string sort = "", [FromQuery] string filter = "{}")
        {
            // The route template starts with a slash, so it ignores the controller prefix and
            // answers at /v1.0/tasks/{relatedId}/worklogs.
            return await ExecuteFunction(async (user, appId) =>
            {
                var query = JsonSerializer.Deserialize<WorklogQueryModel>(filter, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = false
                });
                if (!string.IsNullOrWhiteSpace(sort))
                {
                    query.Sort = sort;
                }
                if (size.HasValue)
                {
                    query.PageSize = size;
                }
                if (page.HasValue)
                {
                    query.CurrentPage = page;
                }

                // Only the related id is forced here, so any actor filters given in the filter
                // JSON are kept, unlike in GetAll.
                query.RelatedObjectId = relatedId;
                var result = await _worklogService.GetAllAsync(appId ?? user.ApplicationId, query);

                return result;
            });
        }

        #endregion

        #region CRUD method
        /// <summary>
        /// Create data
        /// </summary>
        /// <param name="model">Request data</param>
        /// <returns>Object</returns>
        [HttpPost]
        [ProducesResponseType(typeof(ResponseObject<PMWorklog>), StatusCodes.Status200OK)]
        public async Task<IActionResult> Create([FromBody] PMWorklog model)
        {
            return await ExecuteFunction(async (user, appId) =>
            {
                var applicationId = appId ?? user.ApplicationId;
                // The service receives the mapper's output rather than the bound request body.
                var worklog = AutoMapperUtils.GetIgnoreNullMapper<PMWorklog, PMWorklog>().Map<PMWorklog, PMWorklog>(model);
                return await _worklogService.SaveAsync(applicationId, worklog, user);
            });
        }

        /// <summary>
        /// Update data
        /// </summary>
        /// <param name="id">Worklog id</param>
        /// <param name="model">Request data</param>
        /// <returns>Object</returns>
        [HttpPut("{id}")]
        [ProducesResponseType(typeof(ResponseObject<TaskViewModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> Update(long id, [FromBody] PMWorklog model)
        {
            return await ExecuteFunction(async (user, appId)  =>
            {
                var applicationId = appId ?? user.ApplicationId;
                // The lookup is scoped to the application, so an id belonging to another
                // application ends in NotFoundException just like a missing one.
                var record = await _worklogService.FindAsync(applicationId, id);
                if (record == null)
                    throw new NotFoundException("TaskNotFound");
                var worklog = AutoMapperUtils.GetIgnoreNullMapper<PMWorklog, PMWorklog>().Map<PMWorklog, PMWorklog>(model);
                // The route id is applied after mapping, so any Id sent in the body is
                // overwritten.
                worklog.Id = id;
                return await _worklogService.SaveAsync(applicationId, worklog, user);
            });
        }

       
        /// <summary>
        /// Delete data
        /// </summary>
        /// <param name="id">Worklog id</param>
        /// <returns>Object</returns>
        [HttpDelete("{id}")]
        [ProducesResponseType(typeof(ResponseDelete), StatusCodes.Status200OK)]
        public async Task<IActionResult> Delete(long id)
        {
            return await ExecuteFunction(async (user, appId) =>
            {
                var applicationId = appId ?? user.ApplicationId;
                var record = await _worklogService.FindAsync(applicationId, id);
                if (record == null)
                    throw new NotFoundException("TaskNotFound");
                // The single id is wrapped in a one-element array for the batch delete call.
                var result = await _worklogService.DeleteManyAsync(applicationId, new long[] { id }, user);
                // Only the first returned item is used, and its Id, rendered as a string, becomes
                // the Name in the delete response.
                var deleteItem = AutoMapperUtils.AutoMap<PMWorklog, PMWorklog>(result.FirstOrDefault());
                return new ResponseDelete(new ResponseDeleteModel { Name = deleteItem.Id.ToString() });
            });
        }

        #endregion
    }
}
