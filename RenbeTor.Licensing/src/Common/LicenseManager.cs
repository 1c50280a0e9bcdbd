/*
 * Abstract base that concrete license managers extend to list features and metric constraints,
 * fetch one feature by descriptor and version or one constraint by name, and report feature
 * availability.
 */
using System;
using System.Collections.Generic;
using RenbeTor.Licensing.Common.Data;

namespace RenbeTor.Licensing.Common
{
    [CLSCompliant(true)]
    public abstract class LicenseManager
    {
        public abstract IEnumerable<FeatureInfo> GetFeatures();

        public abstract FeatureInfo GetFeatureInfo(string featureDescriptor, string featureVersion);

        public abstract bool IsFeatureAvailable(string featureDescriptor, string featureVersion); 
        
        public abstract IEnumerable<MetricConstraint> GetMetricConstraints();
        
        public abstract MetricConstraint GetMetricConstraint(string metricName);

    }
}
