/*
 * Internal attribute holding one nullability byte for a class, delegate, interface, method or
 * struct; it allows at most one per target and is not inherited.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
        AttributeTargets.Class                 |
        AttributeTargets.Delegate              |
        AttributeTargets.Interface             |
        AttributeTargets.Method                |
        AttributeTargets.Struct,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        public NullableContextAttribute(byte p)
        {
            // The byte is stored unchanged.
            Flag = p;
        }
    }
}
