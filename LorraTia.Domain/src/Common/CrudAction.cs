namespace LorraTia.Domain.Common
{
    /// <summary>The change an audit-trail record tells of (stored as its number).</summary>
    public enum CrudAction
    {
        Add = 1,
        Update = 2,
        Delete = 3
    }
}
