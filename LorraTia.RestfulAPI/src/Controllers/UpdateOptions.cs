namespace LorraTia.RestfulAPI.Controllers
{
    /// <summary>
    /// Per-call options of MatterController's PATCH options route ({optionsenum} in the path).
    /// </summary>
    [System.Flags]
    public enum UpdateOptions
    {
        None = 0,
        DisableAutoNumberingForMatters = 1,
        EnableAutoNumberingForMatters = 2
    }
}
