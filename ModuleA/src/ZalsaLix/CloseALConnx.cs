/*
 * Calls ParentPMCalls.Bye and then shuts down CefSharp, in that order.
 */
using LorraTia.PM.StdComm;
using CefSharp;

namespace ModuleA.ZalsaLix
{
    public static class CloseALConnx
    {
        public static void CloseAL()
        {
            ParentPMCalls.Bye();
            Cef.Shutdown();
        }
    }
}
