/*
 * Drives the worklog HTTP routes end to end through WebApplicationFactory. xUnit builds a new
 * class instance for each test, so each test sends its own random X-Application-Id. Because the
 * service scopes every query by application, rows made by one test never show up in another test's
 * lists or counts.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using SERP.Framework.Common.Responses;
using SERP.ProjectManagement.Entities;
using Xunit;

namespace WorklogAPIs.Tests
{
    public class WorklogControllerTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly HttpClient _client;

        public WorklogControllerTests(WebApplicationFactory<Program> factory)
        {
            _client = factory.CreateClient();
            _client.DefaultRequestHeaders.Add("X-Application-Id", Guid.NewGuid().ToString());
            _client.DefaultRequestHeaders.Add("X-User-Name", "alice");
        }

        private async Task<PMWorklog> CreateAsync(PMWorklog worklog)
        {
            // The created worklog comes back wrapped in ResponseObject, so Data holds the saved
            // row with its assigned Id.
            return (await (await _client.PostAsJsonAsync("/v1/worklogs", worklog)).Content.ReadFromJsonAsync<ResponseObject<PMWorklog>>()).Data;
        }

        [Fact]
        public async Task ListFiltersByActorSortsAndPages()
        {
            foreach (var (actor, time) in new[] { ("bob", 10), ("bob", 30), ("carol", 20) })
            {
                await CreateAsync(new PMWorklog { ActorUsername = actor, TimeSpent = time });
            }
            // "%2B" is an encoded '+', so bob's rows are sorted by TimeSpent ascending (10, 30).
            // Size 1 and page 2 skip one row and return 30, while TotalCount counts both of bob's
            // rows.
            var list = await _client.GetFromJsonAsync<ResponsePagination<PMWorklog>>("/v1/worklogs?actorUsername=bob&size=1&page=2&filter={\"Sort\":\"%2BTimeSpent\"}");

            Assert.Equal(2, list.TotalCount);
            Assert.Equal(30, Assert.Single(list.Data).TimeSpent);
        }

        [Fact]
        public async Task TaskRouteListsOnlyThatTasksWorklogs()
        {
            var taskId = Guid.NewGuid();
            await CreateAsync(new PMWorklog { RelatedObjectId = taskId });
            await CreateAsync(new PMWorklog { RelatedObjectId = Guid.NewGuid() });

            // Only the worklog whose RelatedObjectId equals the task id in the route is expected
            // back.
            Assert.Equal(taskId, Assert.Single((await _client.GetFromJsonAsync<ResponsePagination<PMWorklog>>($"/v1/tasks/{taskId}/worklogs")).Data).RelatedObjectId);
        }

        [Fact]
        public async Task CreateWithoutActorTakesCallersName()
        {
            // No actor is sent, so the saved name comes from the X-User-Name header set in the
            // constructor.
            Assert.Equal("alice", (await CreateAsync(new PMWorklog { TimeSpent = 15 })).ActorUsername);
        }

        [Fact]
        public async Task UpdateChangesTheRoutesWorklog()
        {
            var taskId = Guid.NewGuid();
            var id = (await CreateAsync(new PMWorklog { RelatedObjectId = taskId, TimeSpent = 30 })).Id;

            // The body carries only timeSpent, so RelatedObjectId arrives null and the stored task
            // id is kept, which lets the task route below still find the row.
            await _client.PutAsJsonAsync($"/v1/worklogs/{id}", new { timeSpent = 45 });

            var worklog = Assert.Single((await _client.GetFromJsonAsync<ResponsePagination<PMWorklog>>($"/v1/tasks/{taskId}/worklogs")).Data);
            Assert.Equal(id, worklog.Id);
            Assert.Equal(45, worklog.TimeSpent);
        }

        [Fact]
        public async Task DeleteRemovesAndASecondDeleteIsNotFound()
        {
            var id = (await CreateAsync(new PMWorklog())).Id;

            (await _client.DeleteAsync($"/v1/worklogs/{id}")).EnsureSuccessStatusCode();
            // The first delete must succeed, and deleting the same id again is expected to return
            // 404.
            Assert.Equal(HttpStatusCode.NotFound, (await _client.DeleteAsync($"/v1/worklogs/{id}")).StatusCode);
        }
    }
}
