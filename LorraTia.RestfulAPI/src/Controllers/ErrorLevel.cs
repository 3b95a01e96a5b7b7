namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Keys of the error entries a controller adds to its JSResponse (written by name, as
    /// "initializationError" and "apiError" elsewhere).
    /// </summary>
    public enum ErrorLevel
    {
        initializationError,
        apiError
    }
}
