// Stand-in for the shared S-ERP framework.
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using SERP.Framework.Common;
using SERP.Framework.Common.Exceptions;
using SERP.Framework.Common.Responses;

namespace SERP.Framework.ApiUtils.Controllers
{
    public class ApiControllerBase : ControllerBase
    {
        private readonly ILogger _logger;

        public ApiControllerBase(ILogger logger)
        {
            _logger = logger;
        }

        protected async Task<IActionResult> ExecuteFunction<T>(Func<RequestUser, Guid?, Task<T>> function)
        {
            Guid.TryParse(Request.Headers["X-User-Id"], out var userId);
            Guid.TryParse(Request.Headers["X-Application-Id"], out var applicationId);
            var user = new RequestUser { UserId = userId, UserName = Request.Headers["X-User-Name"], ApplicationId = applicationId };
            try
            {
                return Ok(await function(user, null));
            }
            catch (NotFoundException ex)
            {
                return NotFound(new Response { Code = 404, Message = ex.Message });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                return BadRequest(new Response { Code = 400, Message = ex.Message });
            }
        }
    }
}

namespace SERP.Framework.Common
{
    public class RequestUser
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public Guid ApplicationId { get; set; }
    }

    public static class AutoMapperUtils
    {
        public static IMapper GetIgnoreNullMapper<TSource, TDestination>()
        {
            return new MapperConfiguration(cfg => cfg.CreateMap<TSource, TDestination>()
                .ForAllMembers(options => options.Condition((source, destination, member) => member != null))).CreateMapper();
        }

        public static TDestination AutoMap<TSource, TDestination>(TSource source)
        {
            return GetIgnoreNullMapper<TSource, TDestination>().Map<TDestination>(source);
        }
    }
}

namespace SERP.Framework.Common.Exceptions
{
    public class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message)
        {
        }
    }
}

namespace SERP.Framework.Common.Responses
{
    public class Response
    {
        public int Code { get; set; } = 200;
        public string Message { get; set; } = "Success";
    }

    public class ResponseObject<T> : Response
    {
        public ResponseObject(T data)
        {
            Data = data;
        }

        public T Data { get; set; }
    }

    public class ResponsePagination<T> : ResponseObject<List<T>>
    {
        public ResponsePagination(List<T> data, int totalCount) : base(data)
        {
            TotalCount = totalCount;
        }

        public int TotalCount { get; set; }
    }

    public class ResponseDeleteModel
    {
        public string Name { get; set; }
    }

    public class ResponseDelete : ResponseObject<ResponseDeleteModel>
    {
        public ResponseDelete(ResponseDeleteModel data) : base(data)
        {
        }
    }
}
