/*
 * One document version: identifier bytes, modification time, and whether it is the current one.
 */
using System;

public struct JCloudDocumentVersionMetadata
{
	public byte[] uniqueIdentifier;
    public DateTime modificationDate;
    public bool isCurrent;
}
