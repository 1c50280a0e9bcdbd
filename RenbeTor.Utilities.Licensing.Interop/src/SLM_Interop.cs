/*
 * Managed mirrors of native licensing structures, declared with sequential layout, 8-byte packing
 * and ANSI characters so they can be passed by reference to SLM's extern calls. Each fixed-size
 * char array has one slot more than its RMS size constant, which leaves room for the terminating
 * nul. Each string property wraps one such array: the getter turns the whole array into a string.
 * The setter allocates the array on first use and copies a value in only if it fits. A null or
 * too-long value leaves the array unchanged.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable CS8618, CS8625
#nullable enable
namespace RenbeTor.Utilities.Licensing.Interop
{
    /// <summary>
    /// Passed by reference to SFNTrmsOpenSession; the field order must match the native structure
    /// because the layout is sequential.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    internal struct rmsAuthenticationIdT
    {
        public Int32 structSize;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = SLM.RMS_MAX_AUTHN_TYPE_SZ + 1)]
        public Char[] authnType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = SLM.RMS_MAX_USERNAME_SZ + 1)]
        public Char[] userID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = SLM.RMS_MAX_AUTHN_DATA_SZ + 1)]
        public Char[] authnData;

        public String AuthnType
        {
            // new String over the whole array always yields RMS_MAX_AUTHN_TYPE_SZ + 1 = 65
            // characters, including the nul and anything after it; the text itself ends at the
            // first '\0'.
            get { return authnType == null ? null : new String(authnType); }
            set
            {
                if (authnType == null)
                    authnType = new Char[SLM.RMS_MAX_AUTHN_TYPE_SZ + 1];
                // A 64-character value fills indexes 0 to 63 and puts the nul in the last slot,
                // index 64, while a 65-character value is ignored. Characters left past the new
                // nul by an earlier, longer value stay in the array.
                if (value != null && value.Length <= SLM.RMS_MAX_AUTHN_TYPE_SZ)
                {
                    Array.Copy(value.ToCharArray(), authnType, value.Length);
                    authnType[value.Length] = '\0'; //Ensure The String is properly terminate
                }
            }
        }

        public String UserID
        {
            get { return userID == null ? null : new String(userID); }
            set
            {
                if (userID == null)
                    userID = new Char[SLM.RMS_MAX_USERNAME_SZ + 1];
                // Same rule with a 64-character limit in a 65-slot array.
                if (value != null && value.Length <= SLM.RMS_MAX_USERNAME_SZ)
                {
                    Array.Copy(value.ToCharArray(), userID, value.Length);
                    userID[value.Length] = '\0';
                }
            }
        }

        public String AuthnData
        {
            get { return authnData == null ? null : new String(authnData); }
            set
            {
                if (authnData == null)
                    authnData = new char[SLM.RMS_MAX_AUTHN_DATA_SZ + 1];

                // Same rule with a 128-character limit in a 129-slot array.
                if (value != null && value.Length <= SLM.RMS_MAX_AUTHN_DATA_SZ)
                {
                    Array.Copy(value.ToCharArray(), authnData, value.Length);
                    authnData[value.Length] = '\0';
                }
            }
        }
    }

    /// <summary>
    /// One record per generated license. The public SFNTrmsRequestLicenseGeneration wrapper uses
    /// this struct's marshalled size as the stride between slots in its unmanaged block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    internal struct rmsLicenseInfoT
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = SLM.RMS_LICENSE_SZ + 1)]
        public Char[] licenseCode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = SLM.RMS_MAX_TEMPLATE_NAME_SZ + 1)]
        public Char[] templateID;

        public String LicenseCode
        {
            get { return licenseCode == null ? null : new String(licenseCode); }
            set
            {
                if (licenseCode == null)
                    licenseCode = new Char[SLM.RMS_LICENSE_SZ + 1];
                // Accepts up to 2048 characters, so the nul lands at index 2048 at most, the last
                // slot of the 2049-char buffer.
                if (value != null && value.Length <= SLM.RMS_LICENSE_SZ)
                {
                    Array.Copy(value.ToCharArray(), licenseCode, value.Length);
                    licenseCode[value.Length] = '\0';
                }
            }
        }
        public String TemplateID
        {
            get { return templateID == null ? null : new String(templateID); }
            set
            {
                if (templateID == null)
                    templateID = new Char[SLM.RMS_MAX_TEMPLATE_NAME_SZ + 1];
                if (value != null && value.Length <= SLM.RMS_MAX_TEMPLATE_NAME_SZ)
                {
                    Array.Copy(value.ToCharArray(), templateID, value.Length);
                    templateID[value.Length] = '\0';
                }
            }
        }

    };

    /// <summary>
    /// The eleven server and seven client lock codes are spelled out as separate fields so the
    /// marshaler lays them out inline and in order. Each group follows its own count field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    internal struct rmsLockInfoExT
    {
        public Int32 structSize;
        public Int32 numServerLocks;
        public rmsLockCodeExT serverLockCode1;
        public rmsLockCodeExT serverLockCode2;
        public rmsLockCodeExT serverLockCode3;
        public rmsLockCodeExT serverLockCode4;
        public rmsLockCodeExT serverLockCode5;
        public rmsLockCodeExT serverLockCode6;
        public rmsLockCodeExT serverLockCode7;
        public rmsLockCodeExT serverLockCode8;
        public rmsLockCodeExT serverLockCode9;
        public rmsLockCodeExT serverLockCode10;
        public rmsLockCodeExT serverLockCode11;
        public Int32 numClientLocks;
        public rmsLockCodeExT clientLockCode1;
        public rmsLockCodeExT clientLockCode2;
        public rmsLockCodeExT clientLockCode3;
        public rmsLockCodeExT clientLockCode4;
        public rmsLockCodeExT clientLockCode5;
        public rmsLockCodeExT clientLockCode6;
        public rmsLockCodeExT clientLockCode7;
        public Int32 numSubnets;
        /// <summary>
        /// Holds 7 subnets of 16 characters plus a nul each, 7 × 17 = 119 chars in total.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = SLM.RMS_MAX_NUM_SUBNET * (SLM.RMS_MAX_SUBNET_LEN + 1))]
        public Char[] subnetCode;

        public String Subnetcode
        {
            get { return subnetCode == null ? null : new String(subnetCode); }
            set
            {
                if (subnetCode == null)
                    subnetCode = new Char[SLM.RMS_MAX_NUM_SUBNET * (SLM.RMS_MAX_SUBNET_LEN + 1)];
                // The limit is 7 × 16 = 112 characters, so the nul falls at index 112 at most,
                // within the 119-slot array.
                if (value != null && value.Length <= SLM.RMS_MAX_NUM_SUBNET * SLM.RMS_MAX_SUBNET_LEN)
                {
                    Array.Copy(value.ToCharArray(), subnetCode, value.Length);
                    subnetCode[value.Length] = '\0';
                }
            }
        }
    };

    /// <summary>
    /// Passed by ref to, or laid inline for, the licensing client calls; no code here reads
    /// their fields, so none are declared.
    /// </summary>
    internal struct rmsLockCodeExT { }
    internal struct CHALLENGE { }
    internal struct VLSFeatureInfo { }
    internal struct VLSmachineID { }
    internal struct rmsLockSelInfoT { }
    internal struct rmsParameterT { }

    /// <summary>
    /// The kind of file that VLSsetFileName names.
    /// </summary>
    internal enum VLS_FILE_TYPE { }

#pragma warning restore CS8618
}
