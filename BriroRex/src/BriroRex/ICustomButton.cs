using System.Runtime.InteropServices;

namespace BriroRex
{
    /// <summary>
    /// ICustomButton.
    /// This interface is necessary for exporting COM classes to a TypeLib (.tlb)
    /// (see Assembly > Properties > Build > Make COM Visible.)
    /// Intellisense will not recognize BriroRex.CustomButton without it.
    /// </summary>
    [ComVisible(true)]
    [Guid("31e97b5d-99fc-425d-b8ba-a9640fe44961"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICustomButton
    {
        /// <summary>
        /// Late-bound COM clients bind to these dispatch ids, so changing them breaks existing
        /// hosts.
        /// </summary>
        [DispId(1)]
        void MyClick();

        [DispId(2)]
        void Initialize(string caption, int style, int height, int width);
    }
}
