/*
 * Serializable record describing one licensed feature: name, version, validity window, trial
 * duration, days left, vendor text and extra XML.
 */
namespace RenbeTor.Licensing.Common.Data
{
    using System;
    using System.Xml.Linq;

    [Serializable]
    public class FeatureInfo
    {
        public string FeatureName { get; set; }
        public string FeatureVersion { get; set; }
        public DateTime FeatureValidityStartDate { get; set; }
        public DateTime FeatureValidityEndDate { get; set; }
        public TimeSpan TrialDuration { get; set; }
        public int TrialDaysLeft { get; set; }
        public string VendorInfo { get; set; }
        public bool NeverExpires { 
            get 
            {
                // True only when both hold; an end date of MaxValue with a one-day trial gives
                // false.
                return this.FeatureValidityEndDate == DateTime.MaxValue && this.TrialDuration == TimeSpan.Zero;
            } 
        }
        public XElement XmlExtraInfo { get; set; }
    }
}
