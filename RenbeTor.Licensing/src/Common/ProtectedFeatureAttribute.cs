namespace RenbeTor.Licensing.Common
{
    using System;

    /// <summary>
    /// This attribute is used to protect features in the software.  All protected features
    /// should be Decorated with this attribute to allow the extraction of an XML file that contains the full list
    /// of available features.  An object attributed with this attribute should always be a protected element of a Service
    /// </summary>
    /// <Usage> 
    /// The attribute constructor requires either a string containing the feature guid in format "{xxxxxxxx-xxxx-......-xxxxxxxx}"
    /// or a direct instance of a Guid. This argument designated the Guid value to the decorated feature.
    /// The FeatureElementScanner utility uses this attribute decorator to generate a list of protected features that
    /// will be passed to SafeNet LDK Server
    /// </Usage>
    [AttributeUsage(AttributeTargets.Class)]
    public class ProtectedFeatureAttribute : Attribute
    {
        /// <summary>
        /// Required parameter on the attribute constructors.  The Id is a Guid value that designates the value of the
        /// protected feature in the license manager.
        /// </summary>
        public Guid FeatureId { get; private set; }

        /// <summary>
        /// Set only by the constructors, so it cannot change after the attribute is created.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Constructor for ProtectedFeature Attribute class
        /// </summary>
        /// <param name="featureId">Accepts a Guid value as the feature id in the license manager.</param>
        public ProtectedFeatureAttribute(Guid featureId)
        {
            // This constructor leaves Description null; code reading it must allow for that.
            this.FeatureId = featureId;
        }

        /// <summary>
        /// Constructor for ProtectedFeature Attribute class
        /// </summary>
        /// <param name="featureId">Accepts a string value as the feature id in the license manager.
        /// This value should be in "{xxxxxxxx-xxxx-......-xxxxxxxx}" format.</param>
        public ProtectedFeatureAttribute(string featureId)
        {
            // Throws if the string is not a valid Guid format, so a malformed id fails when the
            // attribute is read.
            this.FeatureId = new Guid(featureId);
            // Description here is the attribute type's own name, not the name of the decorated
            // class, so every feature built this way shares the same description.
            this.Description = this.GetType().Name;
        }

        /// <summary>
        /// Use this overload when each feature needs its own readable description; the id string
        /// must still parse as a Guid.
        /// </summary>
        public ProtectedFeatureAttribute(string featureId, string description)
        {
            this.FeatureId = new Guid(featureId);
            this.Description = description;
        }
    }
}
