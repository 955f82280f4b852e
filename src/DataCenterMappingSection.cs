/*
 * Declares the configuration schema that DataCenterMapper reads: a section exposing a DataCenters
 * collection whose elements carry dns, name, endpoint and securityMode attributes. The collection
 * builds DataCenter elements and keys them by their dns prefix. Program also creates a DataCenter
 * directly in code when a custom endpoint is used.
 */
using System;
using System.Configuration;
using System.ServiceModel;

namespace DacIEServiceCli
{
    public class DataCenterMappingSection : ConfigurationSection
    {
        [ConfigurationProperty("DataCenters")]
        public DataCenterCollection DataCenterItems
        {
            get { return (DataCenterCollection)base["DataCenters"]; }
        }
    }

    /// <summary>
    /// Tells the configuration system which element type the collection holds.
    /// </summary>
    [ConfigurationCollection(typeof(DataCenter))]
    public class DataCenterCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new DataCenter();
        }

        /// <summary>
        /// The key is the dns attribute, the same value DataCenterMapper uses as its dictionary
        /// key.
        /// </summary>
        protected override Object GetElementKey(ConfigurationElement element)
        {
            return ((DataCenter)element).DNSPrefix;
        }
        public DataCenter this[int idx]
        {
            get
            {
                return (DataCenter)BaseGet(idx);
            }
        }
    }

    public class DataCenter : ConfigurationElement
    {
        /// <summary>
        /// Required, and marked as the element's key within the collection.
        /// </summary>
        [ConfigurationProperty("dns", DefaultValue = "", IsKey = true, IsRequired = true)]
        public string DNSPrefix
        {
            get { return (string)this["dns"]; }
            set { this["dns"] = value; }
        }

        [ConfigurationProperty("name", DefaultValue = "", IsKey = false, IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("endpoint", DefaultValue = "", IsKey = false, IsRequired = true)]
        public string Endpoint
        {
            get { return (string)this["endpoint"]; }
            set { this["endpoint"] = value; }
        }

        /// <summary>
        /// Optional; when absent it is Transport. CreateWebServiceChannel passes this value to
        /// WebHttpBinding, so entries use HTTPS unless they set None.
        /// </summary>
        [ConfigurationProperty("securityMode", DefaultValue = WebHttpSecurityMode.Transport, IsKey = false, IsRequired = false)]
        public WebHttpSecurityMode SecurityMode
        {
            get { return (WebHttpSecurityMode)this["securityMode"]; }
            set { this["securityMode"] = value; }
        }
    }
}
