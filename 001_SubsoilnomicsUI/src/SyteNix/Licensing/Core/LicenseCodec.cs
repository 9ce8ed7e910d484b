using System;
using System.Linq;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace SyteNix.Licensing.Core
{
    /// <summary>
    /// Reads a licence: a signed JSON Web Token whose claims describe the licence.
    /// </summary>
    public static class LicenseCodec
    {
        /// <summary>
        /// Validates the token's signature, algorithm and lifetime with the given parameters and
        /// throws the SecurityToken exception of the first failure; on success maps its claims.
        /// </summary>
        public static LicenseToken Decode(string content, TokenValidationParameters parameters)
        {
            var result = new JsonWebTokenHandler().ValidateTokenAsync(content.Trim(), parameters).GetAwaiter().GetResult();
            if (!result.IsValid)
                throw result.Exception ?? new SecurityTokenException("Token validation failed");

            var jwt = (JsonWebToken)result.SecurityToken;
            string Claim(string type) => jwt.Claims.FirstOrDefault(c => c.Type == type)?.Value;

            return new LicenseToken
            {
                Product = Claim("product"),
                LicenseId = Claim("license_id"),
                LicenseType = Claim("license_type"),
                Licensee = Claim("licensee"),
                Email = Claim("email"),
                User = Claim("user"),
                UserId = Claim("user_id"),
                Computer = Claim("computer"),
                Key = Claim("key"),
                Features = jwt.Claims.Where(c => c.Type == "features").Select(c => c.Value).ToList(),
                Expiration = jwt.ValidTo == DateTime.MinValue ? null : jwt.ValidTo,
                IssuedAt = jwt.IssuedAt == DateTime.MinValue ? null : jwt.IssuedAt
            };
        }
    }
}
