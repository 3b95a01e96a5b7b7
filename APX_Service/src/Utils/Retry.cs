/*
 * Runs the action once and calls the fallback only when the action returns false; nothing is
 * repeated.
 */
using System;

namespace APX_Service.Utils
{
    public static class Retry
    {
        public static void Do(
            Func<bool> action,            
            Action fallBack)
        {
            if (!action.Invoke())
            {
                fallBack.Invoke();
            }            
        }
    }
}
