/// <summary>
/// A document's list of version metadata, together with a hash string for that list.
/// </summary>
public struct JCloudDocumentVersions
{
	public string versionsHash;
    public JCloudDocumentVersionMetadata[] versionsMetadata;
}
