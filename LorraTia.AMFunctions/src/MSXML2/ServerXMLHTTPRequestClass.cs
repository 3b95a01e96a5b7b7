/*
 * Declares the COM interface of the MSXML server-side HTTP request object, and its option enum, so
 * managed code can use that object directly. TypeIdentifier marks both as embedded interop types
 * that are matched to the COM library by GUID. Following normal XMLHTTP use, open is called first,
 * then setRequestHeader and setOption, then send, and responseText is read last.
 */
namespace MSXML2 {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("2E9196BF-13BA-4DD4-91CA-6C571F281495"), TypeIdentifier]
    public interface IServerXMLHTTPRequest : IXMLHTTPRequest {
        /// <summary>
        /// Members marked new redeclare members inherited from IXMLHTTPRequest so they can be
        /// called through this interface. Their DispId values must match the COM type library.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        new void open([In, MarshalAs(UnmanagedType.BStr)] string bstrMethod, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrl, [In, Optional, MarshalAs(UnmanagedType.Struct)] object varAsync, [In, Optional, MarshalAs(UnmanagedType.Struct)] object bstrUser, [In, Optional, MarshalAs(UnmanagedType.Struct)] object bstrPassword);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        new void setRequestHeader([In, MarshalAs(UnmanagedType.BStr)] string bstrHeader, [In, MarshalAs(UnmanagedType.BStr)] string bstrValue);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        new void send([In, Optional, MarshalAs(UnmanagedType.Struct)] object varBody);
        [DispId(10)]
        new string responseText {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        /// <summary>
        /// value is marshaled as a VARIANT, so its expected type depends on which option is being
        /// set.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x12)]
        void setOption([In] SERVERXMLHTTP_OPTION option, [In, MarshalAs(UnmanagedType.Struct)] object value);
    }

    [TypeIdentifier("f5078f18-c551-11d3-89b9-0000f81fe221", "MSXML2.SERVERXMLHTTP_OPTION")]
    public enum SERVERXMLHTTP_OPTION {
        SXH_OPTION_URL = -1,
        SXH_OPTION_URL_CODEPAGE = 0,
        SXH_OPTION_ESCAPE_PERCENT_IN_URL = 1,
        SXH_OPTION_IGNORE_SERVER_SSL_CERT_ERROR_FLAGS = 2,
        SXH_OPTION_SELECT_CLIENT_SSL_CERT = 3
    }
}
