namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// HTTP method of a test's request (its HTTP method type id); the same numbers as WinHttpMethod.
    /// </summary>
    public enum AvailableHttpMethodType : byte
    {
        Get = 0,
        Post = 1,
        Head = 2,
        Delete = 3,
        Options = 4,
        Put = 5,
        Trace = 6,
    }
}
