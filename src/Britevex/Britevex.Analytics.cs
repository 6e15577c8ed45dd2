/*
 * The Britevex.Analytics namespace, which GameEvent.cs imports; nothing from it is used yet.
 */
namespace Britevex.Analytics
{
}
