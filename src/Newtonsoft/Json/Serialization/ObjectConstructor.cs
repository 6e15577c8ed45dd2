/*
 * Declares a constructor delegate that takes its arguments as a params array and returns object.
 */
using Newtonsoft.Json.Utilities;

namespace Newtonsoft.Json.Serialization
{
    public delegate object ObjectConstructor<T>(params object[] args);
}
