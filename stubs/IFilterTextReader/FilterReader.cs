// Stand-in for IFilterTextReader.FilterReader (not served). It reads text through the IFilter
// registered in Windows for a file extension; this machine registers none, so opening a reader
// fails with "no filter defined for <extension>", as it does on Windows for an unknown extension.
using System;
using System.IO;

namespace IFilterTextReader
{
    public class FilterReader : TextReader
    {
        public FilterReader(Stream stream, string extension, bool option)
        {
            throw new Exception("no filter defined for " + extension);
        }
    }
}
