namespace ModuleA.Utilities
{
    /// <summary>
    /// The interview page shown in the browser control. ManageWorkItem.RunInterview fills in the @Model values
    /// and puts interviewJs in place of #####InterveiwJS. The page loads the interview script the assembly
    /// session names, and reports its stages to the bound object "boundAsync" (showMessage), and, when the
    /// session completes, asks it to download the documents (startDownload).
    /// </summary>
    public static class Literals
    {
        public static string CallInterview = @"<!DOCTYPE html>
<html>
<head>
<meta charset=""utf-8"" />
<meta http-equiv=""X-UA-Compatible"" content=""IE=edge"" />
<title>Interview</title>
<script type=""text/javascript"" src=""@Model.InterviewJsUrl""></script>
</head>
<body>
<div id=""interview"" data-service-metadata-url=""@Model.ServiceMetadataUrl"" data-session-id=""@Model.CoreAssemblySessionId""></div>
<script type=""text/javascript"">
var interviewSession = {
    coreAssemblySessionId: ""@Model.CoreAssemblySessionId"",
    newAssemblySessionId: ""@Model.newAssemblySessionId"",
    newWorkItemId: ""@Model.newWorkItemId"",
    newLiveTemplatePackageVersionId: ""@Model.newLiveTemplatePackageVersionId"",
    serviceMetadataUrl: ""@Model.ServiceMetadataUrl""
};
#####InterveiwJS
</script>
</body>
</html>";

        public static string interviewJs = @"
(async function () {
    await CefSharp.BindObjectAsync('boundAsync');
    var s = interviewSession;
    function OnHDStart() { boundAsync.showMessage('Message from JS: OnHDStart'); }
    function PreHDSubmit() { boundAsync.showMessage('Message from JS: PreHDSubmit'); }
    function OnSessionComplete() {
        boundAsync.showMessage('Message from JS: OnSessionComplete');
        boundAsync.startDownload('Interview complete', s.coreAssemblySessionId, s.newAssemblySessionId, s.newWorkItemId, s.newLiveTemplatePackageVersionId);
    }
    var el = document.getElementById('interview');
    el.addEventListener('interviewstart', OnHDStart);
    el.addEventListener('interviewsubmit', PreHDSubmit);
    el.addEventListener('interviewcomplete', OnSessionComplete);
    if (window.startInterview) { window.startInterview(el, s.serviceMetadataUrl, s.coreAssemblySessionId); }
})();
";
    }
}
