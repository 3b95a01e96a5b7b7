namespace APX_Service.Core.Constants
{
    /// <summary>
    /// APX is version 1.0 and APXN is version 2.0. Their order gives APX the value 0 and APXN the
    /// value 1.
    /// </summary>
    public enum ApxVersion
    {
        APX,
        APXN
    }
}
