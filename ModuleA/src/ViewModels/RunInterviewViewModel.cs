/*
 * Turns a finished interview into a saved Word file and exposes bindable state for the view.
 * startDownload packs the IDs it receives into a JSPassedBrowserVars and passes it to
 * OnDownloadExecute. DownloadDocCommand also reaches OnDownloadExecute. That method completes the
 * work item's assembly and derives the output path from the first document's name. It then asks
 * before overwriting, polls for the generated document with doubling delays, opens the file in
 * Word once to add two custom properties, saves it, and relaunches it with the system's associated
 * application. Settings is passed unchanged to each service call.
 */
using Microsoft.Office.Core;
using Newtonsoft.Json;
using NavigationApp.Infrastructure.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using LorraTia.HotDocsAdvance.Library;

namespace ModuleA.ViewModels
{
    public class RunInterviewViewModel : BindableBase, IBrowserAware
    {
        private string _title = "HotDocs Forms Interview";
        public Settings Settings { get; set; }
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        private bool _isBusy;
        /// <summary>
        /// Unlike Title, which uses SetProperty and notifies only on a real change, this setter and
        /// the other hand-written setters raise PropertyChanged on every assignment, even when the
        /// value is the same.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
        private string _busyMsg;
        public string BusyMsg
        {
            get { return _busyMsg; }
            set
            {
                _busyMsg = value;
                RaisePropertyChanged("BusyMsg");
            }
        }

        private string address;
        public string Address
        {
            get { return address; }
            set
            {
                address = value;
                RaisePropertyChanged("Address");
            }
        }

        private string finalDocPathAndFileName;
        /// <summary>
        /// Full output path. OnDownloadExecute reads it as a template, rewrites it with the form
        /// name, then splits it into a directory and a file name for the download.
        /// </summary>
        public string FinalDocPathAndFileName
        {
            get { return finalDocPathAndFileName; }
            set
            {
                finalDocPathAndFileName = value;
                RaisePropertyChanged("FinalDocPathAndFileName");
            }
        }

        public event Action ScriptLoadedAction;
        /// <summary>
        /// Invokes subscribers only if any are attached; without the null check, raising an event
        /// with no handlers would throw NullReferenceException. The other Raise helpers follow the
        /// same pattern.
        /// </summary>
        private void RaiseScriptLoaded()
        {
            if (ScriptLoadedAction != null)
                ScriptLoadedAction();
        }
        private string _script;
        public string Script
        {
            get { return _script; }
            set
            {
                _script = value;
                RaisePropertyChanged("Script");
            }
        }

        public event Action FileDownloadedAction;
        private void RaiseFileDownloadedAction()
        {
            if (FileDownloadedAction != null)
                FileDownloadedAction();
        }

        private string _messageFromJs;
        private ModuleA.Utilities.Log log = new ModuleA.Utilities.Log();
        private JSPassedBrowserVars _jSPassedBrowserVars;

        public string MessageFromJs
        {
            get { return _messageFromJs; }
            set
            {
                // Any exception from logging or from a PropertyChanged handler is caught and
                // dropped here, so a caller such as showMessage never sees it.
                try
                {
                    _messageFromJs = value;
                    log.Write($"Message from JS {_messageFromJs}");
                    RaisePropertyChanged("MessageFromJs");

                }
                catch (Exception e)
                {
                    string msg = e.Message;
                }
            }
        }

        public JSPassedBrowserVars jSPassedBrowserVars
        {
            get { return _jSPassedBrowserVars; }
            set
            {
                _jSPassedBrowserVars = value;
                RaisePropertyChanged("jSPassedBrowserVars");
            }
        }
        
        public event Action jSBrowserVarsLoadedAction;
        private void RaisejSBrowserVarsLoaded()
        {
            if (jSBrowserVarsLoadedAction != null)
                jSBrowserVarsLoadedAction();
        }

        public ICommand DownloadDocCommand { get; set; }

        public RunInterviewViewModel()
        {
            // Sets the backing field rather than the property, so no change notification is raised
            // during construction.
            address = "about:blank";
            // The command parameter goes straight to OnDownloadExecute, which expects a
            // JSPassedBrowserVars.
            DownloadDocCommand = new DelegateCommand<object>(OnDownloadExecute);
        }

        /// <summary>
        /// Because this is async void, callers cannot await it and control returns to them at the
        /// first await. The outer catch is the only place its errors are handled.
        /// </summary>
        public async void OnDownloadExecute(object obj)
        {
            try
            {
                IsBusy = true;
                BusyMsg = "Running document generation.  Word will open in a few seconds.";
                // If the parameter is null or of another type, newSessionInfo is null and the next
                // line throws NullReferenceException. Malformed ID strings make Guid.Parse throw
                // FormatException. The outer catch handles both.
                JSPassedBrowserVars newSessionInfo = obj as JSPassedBrowserVars;

                Guid coreAssemblySessionID = Guid.Parse(newSessionInfo.newAssemblySessionId);
                Guid workItemId = Guid.Parse(newSessionInfo.newWorkItemId);
                Guid livetemplatePackageVersionId = Guid.Parse(newSessionInfo.newLiveTemplatePackageVersionId);

                // Assembly is completed for the work item before its documents are requested. The
                // document list and the retry loop both use this workItemId.
                await WorkItemService.CompleteActiveWorkItemAssembly(
                    workItemId, 
                    new AssemblyServiceRepo(), 
                    Settings,
                    log);

                ModuleA.HotDocs.ManageWorkItem mwi = new HotDocs.ManageWorkItem();
                ICollection<LorraTia.HotDocsAdvance.Library.Document> docList = 
                    await mwi.GetDocList(workItemId, Settings);

                // An empty list leaves the path as it is. Otherwise the first document's name
                // without extension (e.g. Form123 from Form123.docx) goes with the current path to
                // FormIDSubs, and the result replaces FinalDocPathAndFileName.
                if (docList.Count() > 0)
                {
                    string formName = System.IO.Path.GetFileNameWithoutExtension(docList.FirstOrDefault().fileName);
                    this.FinalDocPathAndFileName =
                        ModuleA.ZalsaLix.FileNameRules.FormIDSubs(
                            this.FinalDocPathAndFileName,
                            formName);
                }

                var filename = System.IO.Path.GetFileName(FinalDocPathAndFileName);
                var filepath = System.IO.Path.GetDirectoryName(FinalDocPathAndFileName);

                // Dispatcher.Invoke shows the overwrite prompt on the UI thread and waits for the
                // answer before continuing.
                if (System.IO.File.Exists(System.IO.Path.Combine(filepath, filename)))
                {
                    MessageBoxResult query = Application.Current.Dispatcher.Invoke(() => Xceed.Wpf.Toolkit.MessageBox.Show(
                        $"A file with the name {filename} already exists in the current directory.  Would you like to overwrite it? ", "", MessageBoxButton.OKCancel));

                    // Cancel ends the run quietly: busy is cleared and FileDownloadedAction is
                    // still raised, unlike the error path below.
                    if (query == MessageBoxResult.Cancel)
                    {
                        IsBusy = false;
                        RaiseFileDownloadedAction();
                        return;
                    }
                }

                // retry document download call with increasing backoff attempt counter
                int retries = 24;
                    int delayInMS = 1000;
                        ICollection<string> fileNames = null;
                        string firstFile = null;

                    // Allows up to 24 attempts, and a result with at least one file name sets
                    // firstFile and leaves the loop. Only the expected could-not-get-document
                    // error causes a wait. Waits are 1, 2, 4 and 8 s for attempts 1-4, then 16 s
                    // for each of attempts 5-24, which is 335 s in total. Any other service error
                    // message, or a null or empty result, moves to the next attempt without
                    // waiting.
                    for (int i = 1; i <= retries; i++)
                    {
                        // Progress marker: attempt i shows i asterisks at the end of the busy
                        // message.
                        string dots = new string('*', i);
                        try
                    {
                        fileNames =
                        await WorkItemService.GetDocument(
                            coreAssemblySessionID,
                            workItemId,
                            filename,
                            filepath,
                            new AssemblyServiceRepo(),
                            Settings, 
                            log);

                        if (fileNames != null && fileNames.Count >= 1)
                        {
                            firstFile = fileNames.FirstOrDefault();
                            BusyMsg = "Word will open in a few seconds with the document.";
                            break; // success, we got a document
                        }
                    }
                    catch (LorraTia.HotDocsAdvance.Library.HotDocsServiceException e)
                    {
                        if (e.Message == "Work Item Service: Assembly Session Error. Could not get Document.")
                        {
                            // wait for a while and try again
                            switch (i)
                            {
                                // The wording depends on the attempt: 1-4 report queued, 5 reports
                                // waiting, and 6 onward report the service as busy.
                                case 1:
                                case 2:
                                case 3:
                                case 4:
                                    BusyMsg = $"Document is queued for production.    {dots}";
                                    break;
                                case 5:
                                    BusyMsg = $"Document waiting to be serviced.    {dots}";
                                    break;
                                default:
                                    BusyMsg = $"Service busy, document still pending.    {dots}";
                                    break;
                            }
                            log.Write($"{BusyMsg}" + $"  Retry attempt: {i}");

                            // Task.Delay does not block the calling thread, so the UI keeps
                            // repainting during the wait.
                            await System.Threading.Tasks.Task.Delay(delayInMS); // increasing delay in case server is just busy

                            // Trace: 1000 → 2000 → 4000 → 8000 → 16000. At 16000 the test fails,
                            // so the delay stays at 16000.
                            if (delayInMS < 16000)
                                delayInMS = delayInMS += delayInMS; // double the delay for the next time through (up to 16 seconds max)

                            // Checked after the last attempt's wait, so the failure surfaces 16 s
                            // after the final error. The message reaches the user through the
                            // outer catch.
                            if (i == retries && firstFile == null)
                            {
                                throw new Exception("Document has failed, please close interview form and try again.");
                            }
                        } 
                    }
                    catch (Exception)
                    {
                        // Exception types other than the service exception leave the loop at once
                        // and go to the outer catch.
                        throw;
                    }
                }

                // Word is started through interop only to add custom properties to the downloaded
                // file, then closed again.
                Microsoft.Office.Interop.Word.Application app = new Microsoft.Office.Interop.Word.ApplicationClass();
                Microsoft.Office.Interop.Word.Documents _word_docs = app.Documents;
                object fileToOpen = firstFile;
                // Type.Missing fills every optional Open argument, so Word uses its defaults for
                // them.
                object missing = Type.Missing;
                Microsoft.Office.Interop.Word.Document _openDoc = 
                    _word_docs.Open(ref fileToOpen, ref missing, ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing);

                // Marking the document unsaved makes Word write the new custom properties when
                // Close is called with wdSaveChanges.
                _openDoc.Saved = false;

                object properties;
                Type _word_docType;

                // CustomDocumentProperties comes back as a late-bound COM object, so Add is called
                // through reflection. Its arguments are name, link-to-content (false), property
                // type and value. The first property stores the file's own path; the second sets
                // IsHotDocsForm to true.
                properties = _openDoc.CustomDocumentProperties;
                _word_docType = properties.GetType();
                object[] oArgs1 = { "SaveAsFileName", false, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeString, firstFile };
                _word_docType.InvokeMember("Add", BindingFlags.InvokeMethod, null, properties, oArgs1);
                object[] oArgs2 = { "IsHotDocsForm", false, Microsoft.Office.Core.MsoDocProperties.msoPropertyTypeBoolean, true };
                _word_docType.InvokeMember("Add", BindingFlags.InvokeMethod, null, properties, oArgs2);

                // Close writes the new properties, and Quit shuts this Word instance, so the file
                // is not left open in it when it is launched below.
                object saveChanges = Microsoft.Office.Interop.Word.WdSaveOptions.wdSaveChanges;
                ((Microsoft.Office.Interop.Word._Document)_openDoc).Close(ref saveChanges, ref missing, ref missing);
                ((Microsoft.Office.Interop.Word._Application)app).Quit(ref missing, ref missing, ref missing);

                // Process.Start with a document path opens it with the shell's associated
                // application.
                Process.Start(firstFile);
               
                IsBusy = false;
                RaiseFileDownloadedAction();
            }
            catch (Exception e)
            {
                // Appends the inner exception's message, after two spaces, when there is one.
                string eMsg = $"{e.Message}" + (e.InnerException?.Message != null ? "  " + e.InnerException?.Message : "");

                MessageBox.Show("Error downloading. " + eMsg);
                log.Write("(OnDownloadExecute) Error downloading." + eMsg);
                // Only the busy flag is cleared here; FileDownloadedAction is not raised on
                // failure.
                IsBusy = false;
            }
        }

        private void ChromiumWebBrowser_OnFrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
        {
        }


        /// <summary>
        /// The message is stored through MessageFromJs, which logs it. Strings are matched exactly,
        /// and of the three recognised ones only OnSessionComplete adds a further log line.
        /// Anything else has no effect beyond the setter.
        /// </summary>
        public void showMessage(string msg)
        {
            MessageFromJs = msg;

            if (msg == "Message from JS: OnHDStart")
            {

            }
            else if (msg == "Message from JS: PreHDSubmit")
            {
            }
            else if (msg == "Message from JS: OnSessionComplete")
            {
                log.Write("We're done.  Kick off file download");
            }
        }

        /// <summary>
        /// Starts OnDownloadExecute without awaiting it, so this returns as soon as that method
        /// reaches its first await. greeting and coreAssemblySessionId are stored, but
        /// OnDownloadExecute reads only the three new* IDs.
        /// </summary>
        public void startDownload(string greeting, string coreAssemblySessionId, string newAssemblySessionId, string newWorkItemId, string newLiveTemplatePackageVersionId)
        {
            log.Write("Download Begun");
            JSPassedBrowserVars firstVar = new JSPassedBrowserVars();
            firstVar.greeting = greeting;
            firstVar.coreAssemblySessionId = coreAssemblySessionId;
            firstVar.newAssemblySessionId = newAssemblySessionId;
            firstVar.newWorkItemId = newWorkItemId;
            firstVar.newLiveTemplatePackageVersionId = newLiveTemplatePackageVersionId;

            OnDownloadExecute(firstVar);
        }
    }
}
