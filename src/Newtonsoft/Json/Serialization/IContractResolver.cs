/*
 * Declares the resolver contract: given a Type, ResolveContract returns the JsonContract that
 * describes how that type is handled.
 */
using System;
using Newtonsoft.Json.Utilities;
using Newtonsoft.Json.ObservableSupport;
using Newtonsoft.Json.Serialization.DynamicSupport;
using System.Security.Cryptography;

namespace Newtonsoft.Json.Serialization
{
    public interface IContractResolver
    {
        JsonContract ResolveContract(Type type);
    }
}
