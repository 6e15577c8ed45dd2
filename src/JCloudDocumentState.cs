/// <summary>
/// Lifecycle state of an iCloud document. Closed is zero, so a default-initialized field reads as
/// closed, and after openDocument is called the document passes through Opening. Of the remaining
/// states only Normal reports no problem: InConflict means alternate versions exist, and
/// EditingDisabled concerns external changes only.
/// </summary>
public enum JCloudDocumentState
{
	// A document is closed by default, and can be opened with openDocument.
	JCloudDocumentStateClosed = 0,

	// This state indicates the document is currently being opened.
	JCloudDocumentStateOpening,

	// No issues have been detected with the document, and it may be used normally.
	JCloudDocumentStateNormal,

	// There are changes from other devices or users of the iCloud account which have not been resolved (e.g. were made offline). 
	// There are alternate versions of the document. 
	// Important Note: The iOS and OS X constant form of the same value is named UIDocumentStateInConflict or NSDocumentStateInConflict, and it is not recommended to use this mechanism in order to resolve conflicts on native mobile or desktop platforms.
	JCloudDocumentStateInConflict,

	// There was an error in processing external changes that are already saved on iCloud to this device. Changes that are yet to be saved can still be performed. 
	JCloudDocumentStateEditingDisabled
};
