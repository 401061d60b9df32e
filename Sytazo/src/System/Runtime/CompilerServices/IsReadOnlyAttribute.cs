/*
 * Empty internal marker attribute for read-only annotations; it holds no data.
 */
using System;

namespace System.Runtime.CompilerServices
{
    internal sealed class IsReadOnlyAttribute : Attribute
    {
    }
}
