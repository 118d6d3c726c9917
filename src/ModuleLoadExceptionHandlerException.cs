using System;
using System.Runtime.Serialization;
using System.Security;

/// <summary>
/// The exception that is thrown when an exception is thrown while
/// handling the exception that would normally be thrown when a
/// mixed-mode C++/CLI assembly fails to load.
/// </summary>
[Serializable]
internal class ModuleLoadExceptionHandlerException : ModuleLoadException
{
    /// <summary>
    /// The string format mask used to format this exception.
    /// </summary>
    private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

    /// <summary>
    /// Backing field for NestedException. It may be null, and ToString then prints an empty nested
    /// section.
    /// </summary>
    private Exception nestedExceptionValue;

    protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        // Reads the key that GetObjectData writes. Both places must use the same name,
        // "NestedException".
        NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
    }
    public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message,innerException)
    {
        NestedException = nestedException;
    }
    /// <summary>
    /// The exception thrown when handling a <see cref="ModuleLoadException"/> failure.
    /// </summary>
    /// <value>
    /// The exception thrown when handling a <see cref="ModuleLoadException"/> failure.
    /// </value>
    public Exception NestedException
    {
        get
        {
            return this.nestedExceptionValue;
        }
        set
        {
            this.nestedExceptionValue = value;
        }
    }
    /// <summary>
    /// Produces a string representation of the exception.
    /// </summary>
    /// <returns>
    /// A string representation of the exception.
    /// </returns>
    public override string ToString()
    {
        // A null inner or nested exception prints as an empty section instead of throwing.
        string inner = (InnerException != null ? InnerException.ToString() : String.Empty);
        string nested = (NestedException != null) ? NestedException.ToString() : String.Empty;
        object[] args = {
            GetType(),
            Message != null ? Message : String.Empty,
            inner != null ? inner : String.Empty,
            nested != null ? nested : String.Empty
        };
        // The arguments fill {0} type, {1} message, {2} primary (inner) exception and {3} nested
        // exception.
        return String.Format(formatString,args);
    }
    /// <summary>
    /// Overridden to support serialization of the <see cref="NestedException"/>.
    /// </summary>
    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // The base call stores the standard Exception fields. Without it, the deserializing base
        // constructor cannot rebuild them.
        base.GetObjectData(info, context);
        info.AddValue("NestedException", NestedException, typeof(Exception));
    }
}
