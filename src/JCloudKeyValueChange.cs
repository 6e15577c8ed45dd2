/// <summary>
/// One changed key with its old and new values, each tagged with its value type.
/// </summary>
public struct JCloudKeyValueChange
	{
		public string Key;
		public JCloudDataValueType OldValueType;
		public System.Object OldValue; // for different value types use: int, float, float, string
		public JCloudDataValueType NewValueType;
		public System.Object NewValue;
	};
