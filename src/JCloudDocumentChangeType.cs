/// <summary>
/// Kind of change reported for one iCloud document, carried with that document's path inside a
/// JCloudDocumentExternalChange.
/// </summary>
public enum JCloudDocumentChangeType
{
	/**
     * @brief Indicates that the document was added to the iCloud container. This change can happen during the initial gathering of documents.
     */
    Added,

    /**
     * @brief Indicates that the document in the iCloud container was changed.
     */
    Changed,

    /**
     * @brief Indicates that the document was deleted from the iCloud container.
     */
    Removed
};
