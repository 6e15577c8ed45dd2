/*
 * Defines the setting enums and the line-information interface that configure serialization.
 * Several of the enums are bit flags, and their combined members are ORs of the basic ones.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Utilities;

namespace Newtonsoft.Json
{
    public enum ConstructorHandling
    {
        Default,
        AllowNonPublicDefaultConstructor
    }

    [Flags]
    public enum DefaultValueHandling
    {
        Include = 0,
        Ignore = 1,
        Populate = 2,
        /// <summary>
        /// Equals 3, so a bit test for Ignore and a bit test for Populate both come out true for
        /// it.
        /// </summary>
        IgnoreAndPopulate = Ignore | Populate
    }

    public enum Formatting
    {
        None,
        Indented
    }

    public enum MissingMemberHandling
    {
        Ignore,
        Error
    }

    public enum NullValueHandling
    {
        Include,
        Ignore
    }

    public enum ObjectCreationHandling
    {
        Auto,
        Reuse,
        Replace
    }

    [Flags]
    public enum PreserveReferencesHandling
    {
        None = 0,
        Objects = 1,
        Arrays = 2,
        All = Objects | Arrays
    }

    public enum ReferenceLoopHandling
    {
        Error,
        Ignore,
        Serialize
    }

    public enum MemberSerialization
    {
        OptOut,
        OptIn
    }

    public enum Required
    {
        Default,
        AllowNull,
        Always
    }

    [Flags]
    public enum TypeNameHandling
    {
        None = 0,
        Objects = 1,
        Arrays = 2,
        Auto = 4,
        /// <summary>
        /// All is 3 (Objects | Arrays) and leaves out Auto (4), so testing All for the Auto bit
        /// gives false.
        /// </summary>
        All = Objects | Arrays
    }

    /// <summary>
    /// LineNumber and LinePosition carry meaning only when HasLineInfo returns true.
    /// </summary>
    public interface IJsonLineInfo
    {
        bool HasLineInfo();
        int LineNumber { get; }
        int LinePosition { get; }
    }
}
