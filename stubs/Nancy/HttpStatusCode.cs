// Replaces Nancy.HttpStatusCode (Nancy is not served on net10.0): the HTTP status codes as an enum.
namespace Nancy
{
    public enum HttpStatusCode
    {
        OK = 200,
        Accepted = 202,
        NoContent = 204,
        BadRequest = 400,
        Unauthorized = 401,
        NotFound = 404,
        MethodNotAllowed = 405,
        InternalServerError = 500,
    }
}
