/*
 * MVC action filter that writes one information entry before each action runs, giving the action's
 * display name and its bound arguments as JSON; nothing is logged after the action.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace DomainShared.Filter
{
    /// <summary>Logs each action called, with its arguments.</summary>
    public class LoggerFilter : IActionFilter
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private readonly ILogger<LoggerFilter> _logger;

        public LoggerFilter(ILogger<LoggerFilter> logger)
        {
            _logger = logger;
        }

        public void OnActionExecuting(ActionExecutingContext context)
        {
            _logger.LogInformation("{Action} {Arguments}", context.ActionDescriptor.DisplayName, JsonSerializer.Serialize(context.ActionArguments, Options));
        }

        public void OnActionExecuted(ActionExecutedContext context)
        {
        }
    }
}
