using System;
using System.Runtime.Serialization;

/// <summary>
/// An exception that is thrown when a C++/CLI module fails to load.
/// </summary>
[Serializable]
internal class ModuleLoadException : Exception
{
    /// <summary>
    /// A string describing a nested exception that occurred after the
    /// primary exception that caused the module to fail to load.
    /// </summary>
    public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
    /// <summary>
    /// Needed by [Serializable]. The runtime calls this constructor when the exception is
    /// deserialized.
    /// </summary>
    protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info,context) {}
    /// <summary>
    /// The wrapped exception is kept as InnerException.
    /// </summary>
    public ModuleLoadException(string message, Exception innerException) : base(message,innerException)     {}
    public ModuleLoadException(string message) : base(message) {}
}
