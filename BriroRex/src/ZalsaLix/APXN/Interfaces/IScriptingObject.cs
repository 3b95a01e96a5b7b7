/*
 * Lets a script-exposed object ask its host window to close.
 */
using System;

namespace ZalsaLix.APXN.Interfaces
{
    public interface IScriptingObject
    {
        Action RequestClose { get; set; }
    }
}
