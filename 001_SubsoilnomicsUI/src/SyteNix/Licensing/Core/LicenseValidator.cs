/*
 * Checks a license string as a signed token: LicenseValidator decodes it with LicenseCodec under
 * fixed signature and lifetime rules, then compares its product. Every outcome, exceptions
 * included, comes back as a LicenseValidationResult rather than a throw.
 */
using System;
using Microsoft.IdentityModel.Tokens;

namespace SyteNix.Licensing.Core
{
    public class LicenseValidator
    {
        private readonly TokenValidationParameters _validationParameters;
        private readonly string _expectedProduct;

        public LicenseValidator(SecurityKey publicKey, string algorithm, string expectedProduct)
        {
            _expectedProduct = expectedProduct;
            // Only signature, algorithm and lifetime are checked; issuer and audience are not. A
            // zero ClockSkew means a token is rejected from the exact second of its expiry.
            _validationParameters = new TokenValidationParameters
            {
                ValidateIssuer = false,
                ValidateAudience = false,
                ValidateLifetime = true,
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = publicKey,
                ValidAlgorithms = new[] { algorithm },
                ClockSkew = TimeSpan.Zero
            };
        }

        public LicenseValidationResult Validate(string licenseContent)
        {
            try
            {
                var token = LicenseCodec.Decode(licenseContent, _validationParameters);
                // Ordinal comparison is case-sensitive, so a product of "subsoilnomics" fails
                // against "Subsoilnomics".
                if (!string.Equals(token.Product, _expectedProduct, StringComparison.Ordinal))
                {
                    return LicenseValidationResult.Failure($"License is for product '{token.Product}', expected '{_expectedProduct}'");
                }

                return LicenseValidationResult.Success(token);
            }
            catch (SecurityTokenExpiredException)
            {
                // This catch has to come before the SecurityTokenException one, which it derives
                // from, so that expiry gets its own message.
                return LicenseValidationResult.Failure("License has expired");
            }
            catch (SecurityTokenException ex)
            {
                return LicenseValidationResult.Failure("Invalid license: " + ex.Message);
            }
            catch (Exception ex)
            {
                return LicenseValidationResult.Failure("License validation error: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Success carries the token and leaves ErrorMessage null; Failure carries the message and
    /// leaves Token null.
    /// </summary>
    public class LicenseValidationResult
    {
        public bool IsValid { get; set; }
        public string ErrorMessage { get; set; }
        public LicenseToken Token { get; set; }

        public static LicenseValidationResult Success(LicenseToken token)
        {
            return new LicenseValidationResult { IsValid = true, Token = token };
        }

        public static LicenseValidationResult Failure(string error)
        {
            return new LicenseValidationResult { IsValid = false, ErrorMessage = error };
        }
    }
}
