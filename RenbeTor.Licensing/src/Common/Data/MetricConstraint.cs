/*
 * Serializable record pairing a metric name with a string limit and extra XML.
 */
namespace RenbeTor.Licensing.Common.Data
{
    using System;
    using System.Xml.Linq;

    [Serializable]
    public class MetricConstraint
    {
        public string MetricName { get; set; }
        public string Limit { get; set; }
        public XElement XmlExtraInfo { get; set; }
    }
}
