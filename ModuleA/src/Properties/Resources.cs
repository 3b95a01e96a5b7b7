using System.IO;

namespace ModuleA.Properties
{
    /// <summary>
    /// The module's bundled files (Resources/*, embedded): the six default template packages uploaded on first
    /// start and the blank document a new template starts from.
    /// </summary>
    internal static class Resources
    {
        internal static byte[] Def_ClientInitialAppointmentLetter => Get("Def_ClientInitialAppointmentLetter.zip");
        internal static byte[] Def_Client_Engagement_Letter => Get("Def_Client_Engagement_Letter.zip");
        internal static byte[] Def_Client_Information_Request => Get("Def_Client_Information_Request.zip");
        internal static byte[] Def_FAXCoverSheet => Get("Def_FAXCoverSheet.zip");
        internal static byte[] Def_Pleading_Paper => Get("Def_Pleading_Paper.zip");
        internal static byte[] Def_Settlement_Letter => Get("Def_Settlement_Letter.zip");
        internal static byte[] HotDocsDocument => Get("HotDocsDocument.docx");

        private static byte[] Get(string name)
        {
            using (var s = typeof(Resources).Assembly.GetManifestResourceStream("ModuleA.Resources." + name))
            using (var ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
