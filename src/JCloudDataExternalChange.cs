/// <summary>
/// One batch of external key-value changes, together with the reason they happened.
/// </summary>
public struct JCloudDataExternalChange
{
    public JCloudDataChangeReason Reason;
    public JCloudKeyValueChange[] ChangedKeyValues;
};
