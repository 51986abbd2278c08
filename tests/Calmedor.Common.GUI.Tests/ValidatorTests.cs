using System;
using Calmedor.Common.GUI.Helpers;
using Xunit;

namespace Calmedor.Common.GUI.Tests
{
    // Mono has no WPF, so only the parts that do not load PresentationFramework run here.
    public class ValidatorTests
    {
        [Theory]
        [InlineData("user@example.com", true)]
        [InlineData("user.example.com", false)]
        [InlineData(null, false)]
        public void Email(string email, bool valid)
        {
            Assert.Equal(valid, EmailValidatorHelper.Validate(email));
        }

        [Theory]
        [InlineData(new[] { "10.0.0.1", "", "192.168.0.0/16", " 10.0.0.1 - 10.0.0.9 ", "::1" }, true)]
        [InlineData(new[] { "10.0.0.1", "10.0.0.300" }, false)]
        [InlineData(new[] { "10.0.0.1-" }, false)]
        [InlineData(new[] { "10.0.0.0/40" }, false)]
        [InlineData(new[] { "  " }, true)]
        public void Address_list_lines_must_each_be_an_address_range_or_network(string[] lines, bool valid)
        {
            Assert.Equal(valid, IPAddressesListValidatorHelper.Validate(string.Join(Environment.NewLine, lines)));
        }

        [Theory]
        [InlineData("abc", "Abc")]
        [InlineData(null, null)]
        public void Capitalizer_raises_the_first_letter_only(string input, string expected)
        {
            // StringCapitalizer is internal; the WPF converter that calls it does not load under Mono.
            var capitalize = typeof(EmailValidatorHelper).Assembly.GetType("Text.StringCapitalizer").GetMethod("FirstCharToUpper");

            Assert.Equal(expected, capitalize.Invoke(null, new object[] { input }));
        }
    }
}
