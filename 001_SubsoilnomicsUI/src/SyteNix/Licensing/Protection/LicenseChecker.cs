/*
 * Checks a licence file. It loads a PEM public key from a resource embedded in this assembly and
 * builds an RSA key from it. The file's text then goes to LicenseValidator together with the
 * expected algorithm and product. A missing resource is returned as a failure result instead of an
 * exception.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;
using SyteNix.Licensing.Core;

namespace SyteNix.Licensing.Protection
{
    /// <summary>
    /// Checks a licence file against the public key embedded in this assembly under the given
    /// resource name. Without that resource every licence is refused.
    /// </summary>
    public class LicenseChecker
    {
        private readonly string _publicKeyResource;
        private readonly string _algorithm;
        private readonly string _expectedProduct;

        public LicenseChecker(string publicKeyResource, string algorithm, string expectedProduct)
        {
            _publicKeyResource = publicKeyResource;
            _algorithm = algorithm;
            _expectedProduct = expectedProduct;
        }

        public LicenseValidationResult CheckLicenseFile(string path)
        {
            // The key is read again on every call; nothing is cached between checks.
            using var stream = typeof(LicenseChecker).Assembly.GetManifestResourceStream(_publicKeyResource);
            if (stream == null)
                return LicenseValidationResult.Failure($"Public key resource '{_publicKeyResource}' not found");

            var rsa = RSA.Create();
            rsa.ImportFromPem(new StreamReader(stream).ReadToEnd());
            var validator = new LicenseValidator(new RsaSecurityKey(rsa), _algorithm, _expectedProduct);
            // A missing or unreadable licence file throws from File.ReadAllText instead of
            // producing a failure result.
            return validator.Validate(File.ReadAllText(path));
        }
    }
}
