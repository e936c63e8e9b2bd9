using System;
using FenleNo.Books.Proto;

namespace FenleNo.Core.Documents;

// Carries the ErrorKind next to the message.
public sealed class BookException : Exception
{
    /// <summary>
    /// The message becomes Exception.Message; Kind carries the ErrorKind alongside.
    /// </summary>
    public BookException(ErrorKind kind, string message) : base(message)
    {
        Kind = kind;
    }

    public ErrorKind Kind { get; }

    /// <summary>
    /// Shortcut for checking that Kind is ErrorKind.Cancelled.
    /// </summary>
    public bool IsCancelled => Kind == ErrorKind.Cancelled;
}
