/*
 * COM IDispatch contract with a single Initialize call that passes an information string.
 */
using LantaDor.Common.UI;
using LantaDor.UI.UserControls;
using System;
using System.Runtime.InteropServices;

namespace LantaDor
{
    [Guid("1ceb2888-d8b9-453f-af20-336db51ea1f0")]
    [ComVisible(true)]
    public interface IInfoIcon
    {
        [DispId(1)]
        void Initialize(string information);
    }
}
