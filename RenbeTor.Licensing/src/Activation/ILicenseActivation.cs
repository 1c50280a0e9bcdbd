/*
 * Contract that takes an authorization code and returns a string result.
 */
namespace RenbeTor.Licensing.Activation
{
    using System;

    [CLSCompliant(true)]
    public interface ILicenseActivation
    {
        string SFNT_SRV_CONNECTION_ERROR { get; }
        string ActivateLicense(string authorizationCode);
    }
}
