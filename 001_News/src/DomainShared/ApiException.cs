using System;

namespace DomainShared
{
    /// <summary>A refusal whose message is answered to the caller by ExceptionFilter.</summary>
    public class ApiException : Exception
    {
        public ApiException(string message) : base(message)
        {
        }
    }
}
