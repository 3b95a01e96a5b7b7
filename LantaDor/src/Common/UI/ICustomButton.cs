/*
 * IButton is the click contract that CustomButtonUserControl implements. ICustomButton is the
 * IDispatch interface that CustomButton uses as its COM event source, with fixed DispIds.
 */
using System;
using System.Runtime.InteropServices;

namespace LantaDor.Common.UI
{
    public interface IButton
    {
        event Action Click;
    }

    [Guid("c1f3beff-7402-4be0-8bb9-1d7bedc9932f")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICustomButton
    {
        [DispId(1)]
        void MyClick();

        [DispId(2)]
        void Initialize(string caption, int style, int height, int width);
    }
}
