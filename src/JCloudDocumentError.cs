/// <summary>
/// Failure codes for iCloud document operations, numbered in declaration order from PluginError at
/// zero. They fall into caller errors (InvalidArguments, DocumentNotFound, OverwriteError,
/// InvalidVersionIdentifier, InvalidVersionsHash), environment errors (CloudUnavailable,
/// InvalidPlatform, DownloadTimeout) and internal failures (PluginError, NativeError, SyncError).
/// InvalidVersionsHash means that the conflict versions fetched earlier are out of date, so a new
/// set of versions has to be fetched before conflicts can be resolved.
/// </summary>
public enum JCloudDocumentError
{
	/**
     * @brief Generic error. This error is returned when faced with unexpected plugin issues.
     */
    PluginError,

    /**
     * @brief The function was called with invalid arguments. For instance, openDocument was called with an empty string path.
     */
    InvalidArguments,

    /**
     * @brief No document with the provided path exists in the application's iCloud container.
     */
    DocumentNotFound,

    /**
     * @brief A document with the provided path was already created in the application's iCloud container.
     */
    OverwriteError,

    /**
     * @brief Internal error on native devices when saving or opening a document.
     */
    NativeError,

    /**
     * @brief iCloud is not available on the  device.
     */
    CloudUnavailable,

    /**
     * @brief A fetch or generate operation for conflict document versions was performed with an invalid version identifier.
     */
    InvalidVersionIdentifier,

    /**
     * @brief The current conflict document versions were changed since the original versions had been fetched.
     */
    InvalidVersionsHash,

    /**
     * @brief An operation exceded its timeout.
     */
    DownloadTimeout,

    /**
     * @brief Indicates that some function was called on an running platform that does not support this function. For instance, WebGL does not support iCloud documents.
     */
    InvalidPlatform,

    /**
     * @brief An error has occurred while synchronizashion.
     */
    SyncError
};
