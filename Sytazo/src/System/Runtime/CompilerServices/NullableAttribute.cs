/*
 * Internal attribute that records nullability as a byte array, built from one byte or a whole
 * array; it allows one use per target and is not inherited.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
        AttributeTargets.Class                 |
        AttributeTargets.Event                 |
        AttributeTargets.Field                 |
        AttributeTargets.GenericParameter      |
        AttributeTargets.Parameter             |
        AttributeTargets.Property              |
        AttributeTargets.ReturnValue,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        /// <summary>
        /// Wraps the single byte in a one-element array, so both constructors leave NullableFlags
        /// as an array.
        /// </summary>
        public NullableAttribute(byte p)
        {
            NullableFlags = new[] { p };
        }

        public NullableAttribute(byte[] p)
        {
            // Keeps the caller's array reference itself, not a copy.
            NullableFlags = p;
        }
    }
}
