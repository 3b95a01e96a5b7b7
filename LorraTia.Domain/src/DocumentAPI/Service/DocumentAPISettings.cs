namespace LorraTia.Domain.DocumentAPI.Service
{
    /// <summary>Settings of a document-service call (IManageDocumentAPIs has no implementation yet).</summary>
    public class DocumentAPISettings
    {
    }
}
