using System.Runtime.InteropServices;

namespace BriroRex
{
    /// <summary>
    /// IInfoIcon.
    /// This interface is necessary for exporting COM classes to a TypeLib (.tlb)
    /// (see Assembly > Properties > Build > Make COM Visible.)
    /// Intellisense will not recognize BriroRex.InfoIcon without it.
    /// </summary>
    [ComVisible(true)]
    [Guid("8ffde414-9460-4a77-a008-b08486040cde")]
    public interface IInfoIcon
    {
        /// <summary>
        /// COM callers bind to DispId 1 for Initialize, so keep it stable.
        /// </summary>
        [DispId(1)]
        void Initialize(string information);
    }
}
