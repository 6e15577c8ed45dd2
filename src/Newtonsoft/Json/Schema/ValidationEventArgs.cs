/*
 * Declares the delegate type for handlers that receive schema validation events with their
 * arguments.
 */
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json.Schema
{
    public delegate void ValidationEventHandler(object sender, ValidationEventArgs e);
}
