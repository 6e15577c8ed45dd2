/// <summary>
/// Type of a stored key-value value; Null is zero, so a default-initialized field reads as Null.
/// </summary>
public enum JCloudDataValueType
{
	JCloudDataNull = 0,
	JCloudDataInt, // NOT supported in Android
	JCloudDataFloat, // NOT supported in Android
	JCloudDataString
};
