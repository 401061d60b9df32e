/*
 * Reads the Country member AX through reflection and checks that its DescriptionAttribute names
 * the currency as Euro and its SymbolAttribute holds the euro sign.
 */
using System.ComponentModel;
using Common.Attributes;
using Common.Enums;
using Xunit;

namespace WakeOnLanClient.Tests
{
    public class CommonEnumsTests
    {
        [Fact]
        public void CountryMemberCarriesItsCurrencyDescriptionAndSymbol()
        {
            var field = typeof(Country).GetField(nameof(Country.AX));

            // Taking element [0] throws if the member lacks the attribute, so a missing attribute
            // fails the test before either assert runs.
            var description = (DescriptionAttribute)field.GetCustomAttributes(typeof(DescriptionAttribute), false)[0];
            var symbol = (SymbolAttribute)field.GetCustomAttributes(typeof(SymbolAttribute), false)[0];

            Assert.Equal("Euro", description.Description);
            Assert.Equal("€", symbol.Symbol);
        }
    }
}
