// Stand-in for the office core type library (the mail client can't be had here): the one enum
// that the ribbon uses.
namespace Microsoft.Office.Core
{
    public enum RibbonControlSize
    {
        RibbonControlSizeRegular = 0,
        RibbonControlSizeLarge = 1
    }
}
