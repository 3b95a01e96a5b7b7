/*
 * Replaces the FORMID placeholder in a file name with a given value stripped of spaces, but only
 * where a slash or underscore sits beside it.
 */
namespace ModuleA.ZalsaLix
{
    public static class FileNameRules
    {
        public static string FormIDSubs(string fileName, string replacementValue)
        {
            replacementValue = replacementValue.Replace(" ", "");
            fileName = fileName.Replace("/FORMID", "/" + replacementValue);
            // The two-sided underscore form runs before the one-sided forms, so with value X Y,
            // a_FORMID_b becomes a_XY_b; a bare FORMID stays unchanged.
            fileName = fileName.Replace("_FORMID_", "_" + replacementValue + "_");
            fileName = fileName.Replace("_FORMID", "_" + replacementValue);
            fileName = fileName.Replace("FORMID_", replacementValue + "_");
            return fileName;
        }
    }
}
