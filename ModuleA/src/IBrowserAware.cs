using System;
using System.Windows.Input;
using LorraTia.HotDocsAdvance.Library;

namespace ModuleA
{
    /// <summary>
    /// The interview view model the browser view talks to: the settings and output file it is given, the
    /// messages the interview script sends, and the download it starts.
    /// </summary>
    public interface IBrowserAware
    {
        Settings Settings { get; set; }
        string FinalDocPathAndFileName { get; set; }
        event Action FileDownloadedAction;
        string MessageFromJs { get; set; }
        ICommand DownloadDocCommand { get; }
    }
}
