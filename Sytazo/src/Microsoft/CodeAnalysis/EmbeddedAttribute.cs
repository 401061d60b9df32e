/*
 * Empty internal attribute type that works only as a marker and carries no data.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {	
    }
}
