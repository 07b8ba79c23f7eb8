/*
 * Checks Code against RFC 6238 SHA-256 vectors and shows that case, spaces and padding in the
 * secret do not change the result.
 */
using Xunit;

namespace DealerCodeWpf;

public class TokenCodeTests
{
    // Base32 of the ASCII "12345678901234567890123456789012", RFC 6238's SHA-256 seed.
    const string Secret = "GEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQGEZA";

    [Fact]
    public void MatchesRfc6238Sha256()
    {
        Assert.Equal("119246", TokenCode.Code(Secret, 59));
        // This vector's leading zero checks the D6 padding.
        Assert.Equal("084774", TokenCode.Code(Secret, 1111111109));
    }

    [Fact]
    public void LowerCaseSpacesAndPaddingDecodeAlike()
    {
        string plain = TokenCode.Code(Secret, 59);
        Assert.Equal(plain, TokenCode.Code(Secret.ToLowerInvariant(), 59));
        // Spaces are skipped as non-alphabet characters.
        Assert.Equal(plain, TokenCode.Code("GEZD GNBV GY3T QOJQ GEZD GNBV GY3T QOJQ GEZD GNBV GY3T QOJQ GEZA", 59));
        Assert.Equal(plain, TokenCode.Code(Secret + "====", 59));
    }
}
