/*
 * Action filter that lets only the client's own cache keep a result: Cache-Control is set to
 * private with must-revalidate, and Expires is set one day ahead in UTC. The headers are set
 * before base.OnResultExecuting runs.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Net.Http.Headers;

namespace GuardianWebCore.Utils
{
    /// <summary>
    /// Handles HTTP caching headers for client
    /// </summary>
    public class PrivateCacheAttribute : ActionFilterAttribute
    {
        public override void OnResultExecuting(ResultExecutingContext context)
        {
            var headers = context.HttpContext.Response.GetTypedHeaders();
            headers.CacheControl = new CacheControlHeaderValue
            {
                Private = true,
                NoStore = false,
                MustRevalidate = true
            };
            headers.Expires = DateTimeOffset.UtcNow.AddDays(1);
            base.OnResultExecuting(context);
        }
    }
}
