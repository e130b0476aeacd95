namespace Garranix.Tools.Checks
{
    using System;
    using System.Xml.Serialization;

    using Garranix.Classes;

    #region SQLScript

    /// <summary>
    /// Summary Description for <see cref="SQLScript"/>
    /// </summary>
    [XmlRoot]
    public class SQLScript
    {
        #region Constructors

        /// <summary>
        /// Default Constructor for <see cref="SQLScript"/>
        /// </summary>
        public SQLScript()
        {
            // FailureMessage starts null while FileName and Query start empty; XmlSerializer
            // writes no attribute for a null string but does write one for an empty string.
            FailureMessage = null;
            FileName = "";
            Query = "";
        }

        /// <summary>
        /// Constructor for <see cref="SQLScript"/>
        /// </summary>
        /// <param name="sFailureMessage">Instance of the <see cref="System.String"/></param>
        /// <param name="sFileName">Instance of the <see cref="System.String"/></param>
        public SQLScript(string sFailureMessage, string sFileName)
        {
            // Query is not assigned here, so it stays null rather than empty.
            FailureMessage = sFailureMessage;
            FileName = sFileName;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the FailureMessage.
        /// </summary>
        /// <value>The FailureMessage.</value>
        [XmlAttribute]
        public string FailureMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the filename.
        /// </summary>
        /// <value>The filename.</value>
        [XmlAttribute]
        public string FileName
        {
            get;
            set;
        }

        #region Query

        /// <summary>
        /// Gets or sets the query.
        /// </summary>
        /// <value>The query.</value>
        [XmlAttribute]
        public string Query
        {
            get;
            set;
        }

        #endregion
        #endregion
    }
    #endregion
}
