/*
 * Holds the claims of a validated licence token as settable fields. When LicenseCodec fills it,
 * absent string claims stay null, and the two dates are null when the token carries none.
 */
using System;
using System.Collections.Generic;

namespace SyteNix.Licensing.Core
{
    /// <summary>
    /// The claims of a validated licence token.
    /// </summary>
    public class LicenseToken
    {
        public string Product { get; set; }
        public string LicenseId { get; set; }
        public string LicenseType { get; set; }
        public string Licensee { get; set; }
        public string Email { get; set; }
        public string User { get; set; }
        public string UserId { get; set; }
        public string Computer { get; set; }
        public string Key { get; set; }
        /// <summary>
        /// Initialised so readers can enumerate it without a null check.
        /// </summary>
        public List<string> Features { get; set; } = new();
        public DateTime? Expiration { get; set; }
        public DateTime? IssuedAt { get; set; }
    }
}
