/*
 * Declares an internal attribute contract that exposes one Type through MetadataClassType.
 */
using System;
using Newtonsoft.Json.Utilities;

namespace Newtonsoft.Json.Serialization
{
    internal interface IMetadataTypeAttribute
    {
        Type MetadataClassType { get; }
    }
}
