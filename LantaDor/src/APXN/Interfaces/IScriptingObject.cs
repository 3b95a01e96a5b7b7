/*
 * Settable RequestClose callback, not marked ComVisible, unlike the COM interfaces.
 */
using System;

namespace LantaDor.APXN.Interfaces
{
    public interface IScriptingObject
    {
        Action RequestClose
        {
            get;
            set;
        }
    }
}
