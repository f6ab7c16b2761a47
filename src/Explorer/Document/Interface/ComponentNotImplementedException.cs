/*
 * Custom exception that carries a message and no other data of its own.
 */
using System;

namespace Explorer.Document.Interface
{
#pragma warning disable 1591
    public class ComponentNotImplementedException : Exception
    {
        public ComponentNotImplementedException(string message) : base(message) {}
    }
#pragma warning restore 1591
}
