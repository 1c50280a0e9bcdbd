/*
 * Contract producing a machine fingerprint string from integer lock criteria.
 */
namespace RenbeTor.Licensing.Utilities
{
    using System;

    [CLSCompliant(true)]
    public interface ILicenseUtilities
    {
        string GetMachineFingerPrint(int lockCriteria);
    }
}
