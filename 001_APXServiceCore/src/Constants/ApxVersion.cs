namespace APX_Service.Core.Constants
{
    /// <summary>
    /// Apx is version 1.0 and Apxn is version 2.0. Their order gives Apx the value 0 and Apxn the
    /// value 1.
    /// </summary>
    public enum ApxVersion
    {
        Apx,
        Apxn
    }
}
