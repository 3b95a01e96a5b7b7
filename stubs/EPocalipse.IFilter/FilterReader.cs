// Stand-in for EPocalipse.IFilter.FilterReader (not served). It reads a file's text through the
// IFilter registered in Windows for its extension; this machine registers none, so opening a
// reader fails with "no filter defined for <extension>".
using System;
using System.IO;

namespace EPocalipse.IFilter
{
    public class FilterReader : TextReader
    {
        public FilterReader(string fileName)
        {
            throw new Exception("no filter defined for " + Path.GetExtension(fileName));
        }
    }
}
