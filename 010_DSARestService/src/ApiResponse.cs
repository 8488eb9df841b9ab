/*
 * Holds a status code, a message and an optional payload; Populate sets all three and returns the
 * same instance, so creating and filling can be chained.
 */
namespace DSARestService
{
    public class ApiResponse
    {
        public int StatusCode { get; set; }
        public string Message { get; set; }
        public object Response { get; set; }

        public ApiResponse() { }

        public ApiResponse Populate(int statusCode, string message)
        {
            return Populate(statusCode, message, null);
        }

        public ApiResponse Populate(int statusCode, string message, object body)
        {
            StatusCode = statusCode;
            Message = message;
            Response = body;
            return this;
        }
    }
}
