/*
 * Lists three ways to handle a schema that has no id, numbered 0 to 2.
 */
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json.Schema
{
    public enum UndefinedSchemaIdHandling
    {
        None,
        UseTypeName,
        UseAssemblyQualifiedName
    }
}
