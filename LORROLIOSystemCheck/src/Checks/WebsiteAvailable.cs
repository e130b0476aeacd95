namespace Garranix.Tools.Checks
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    using Garranix.Classes;

    /// <summary>
    /// Summary Description for <see cref="WebsiteAvailable"/>
    /// </summary>
    [XmlRoot]
    public class WebsiteAvailable : ICheck
    {
        [XmlIgnore]
        public string Title
        {
            get { return "Internet Check"; }
        }

        /// <summary>
        /// Default Constructor for <see cref="WebsiteAvailable"/>
        /// </summary>
        public WebsiteAvailable()
        {
            FailureMessage = null;
            // The default target is used when the XML gives no WebAddress attribute.
            WebAddress = "http://www.google.com";
        }

        /// <summary>
        /// Constructor for <see cref="WebsiteAvailable"/>
        /// </summary>
        /// <param name="sFailureMessage">Instance of the <see cref="System.String"/></param>
        /// <param name="sWebSite">Instance of the <see cref="System.String"/></param>
        public WebsiteAvailable(string sFailureMessage, string sWebSite)
        {
            FailureMessage = sFailureMessage;
            WebAddress = sWebSite;
        }

        /// <summary>
        /// Gets or sets the failure message.
        /// </summary>
        /// <value>The failure message.</value>
        [XmlAttribute]
        public string FailureMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Whether check shall fail or succeed if conditions met
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool Deny
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the web address.
        /// </summary>
        /// <value>The web address.</value>
        [XmlAttribute]
        public string WebAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true only if the request completes without throwing. Any exception, whether from
        /// name lookup, timeout, an error status or a malformed address, gives false and is not
        /// logged. Deny is not applied here.
        /// </summary>
        public bool RunSingleCheck()
        {
            TheLog.WriteLine("    Checking site {0}", WebAddress);

            bool retValue = false;

            try
            {
                using (HeadClient headClient = new HeadClient())
                {
                    //dont use proxy
                    headClient.Proxy = null;
                    headClient.HeadOnly = true;
                    headClient.DownloadString(WebAddress);

                    TheLog.WriteLine("Website <{0}> found", WebAddress);
                    // Reached only after DownloadString has returned, so success is logged before
                    // the flag is set.
                    retValue = true;
                }
            }
            catch (Exception)
            {
            }

            return retValue;
        }
    }
}
