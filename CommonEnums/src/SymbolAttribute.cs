using System;

namespace Common.Attributes
{
    /// <summary>
    /// The currency sign of a Country member, read beside its Description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SymbolAttribute : Attribute
    {
        public SymbolAttribute(string symbol)
        {
            Symbol = symbol;
        }

        public string Symbol { get; }
    }
}
