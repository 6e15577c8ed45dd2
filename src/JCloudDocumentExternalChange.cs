/// <summary>
/// One external document change: the affected document's path and what happened to it.
/// </summary>
public struct JCloudDocumentExternalChange
{
    public string path;
    public JCloudDocumentChangeType change;
}
