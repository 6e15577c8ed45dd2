/*
 * Enum tagging a JSON example object as a base class or a subclass.
 */
namespace DustinHorne.Json.Examples {
	public enum JNObjectType {
		BaseClass,
		SubClass
	}
}
