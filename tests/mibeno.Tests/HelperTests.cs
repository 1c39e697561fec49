/*
 * Checks the card-type, Luhn and email helpers against fixed inputs. The assembly attribute turns
 * off parallel runs for every test class in this assembly, since the tests share static options,
 * the home photo folders and the store.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mibeno.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// The expected value is declared as object and the result is cast to object, so
        /// Assert.Equal compares boxed values of the same enum type. Spaces inside a number, as in
        /// the Visa case, are expected to be accepted, while one digit fewer turns an otherwise
        /// valid number Invalid.
        /// </summary>
        [Theory]
        [InlineData("378282246310005", helper.CardType.AmericanExpress)]
        [InlineData("37828224631000", helper.CardType.Invalid)]
        [InlineData("30569309025904", helper.CardType.DinersClubInternational)]
        [InlineData("5555555555554444", helper.CardType.DinersClubUSandCanada)]
        [InlineData("6011111111111117", helper.CardType.DiscoverCard)]
        [InlineData("5105105105105100", helper.CardType.MasterCard)]
        [InlineData("4175001234567890", helper.CardType.VisaElectron)]
        [InlineData("4111 1111 1111 1111", helper.CardType.Visa)]
        [InlineData("411111111111", helper.CardType.Invalid)]
        [InlineData("DNE123456", helper.CardType.Bankcard)]
        [InlineData("9999999999999999", helper.CardType.Unknown)]
        public void CardTypeFollowsPrefixAndLength(string number, object expected)
        {
            Assert.Equal(expected, (object)helper.GetCardType(number));
        }

        /// <summary>
        /// The hyphenated form of a Luhn-valid number is expected to be false, so the check takes
        /// the string as given and does not drop separators.
        /// </summary>
        [Theory]
        [InlineData("79927398713", true)]
        [InlineData("4111111111111111", true)]
        [InlineData("4111111111111112", false)]
        [InlineData("4111-1111-1111-1111", false)]
        public void LuhnChecksDigitSum(string number, bool valid)
        {
            Assert.Equal(valid, helper.IsLUHNValid(number));
        }

        /// <summary>
        /// A bracketed numeric domain is expected to pass, while a domain without a dot, a space in
        /// the user part and an empty string are not.
        /// </summary>
        [Theory]
        [InlineData("user@example.com", true)]
        [InlineData("first.last-x@mail.example.co.uk", true)]
        [InlineData("user@[10.0.0.1]", true)]
        [InlineData("user@example", false)]
        [InlineData("user example@example.com", false)]
        [InlineData("", false)]
        public void EmailNeedsUserAndDomain(string address, bool valid)
        {
            Assert.Equal(valid, helper.isEmail(address));
        }
    }
}
