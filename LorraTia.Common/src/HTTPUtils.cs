/*
 * Declares a class with only an empty public constructor and no other members.
 */
#region Using Directives 

using System.Net.Http;
using System.IO.Compression;
using System.Xml.XPath;
using System.Security.Cryptography;
using System.Net.Http.Headers;

#endregion

namespace LorraTia.Common
{
    public  class HTTPUtils
    {
        public HTTPUtils()
        {}

    }
    
}
