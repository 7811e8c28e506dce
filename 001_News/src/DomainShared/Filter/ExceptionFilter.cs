using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;

namespace DomainShared.Filter
{
    /// <summary>
    /// An ApiException is answered with its message (400) instead of a server error; any other
    /// exception is logged and left to the error page.
    /// </summary>
    public class ExceptionFilter : IExceptionFilter
    {
        private readonly ILogger<ExceptionFilter> _logger;

        public ExceptionFilter(ILogger<ExceptionFilter> logger)
        {
            _logger = logger;
        }

        public void OnException(ExceptionContext context)
        {
            if (context.Exception is ApiException)
            {
                context.Result = new BadRequestObjectResult(context.Exception.Message);
                context.ExceptionHandled = true;
            }
            else
            {
                _logger.LogError(context.Exception, "{Action} failed", context.ActionDescriptor.DisplayName);
            }
        }
    }
}
