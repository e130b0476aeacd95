/*
 * Holds an XML-serializable list of checks of one type, together with list-wide settings that
 * decide how their results combine. The settings are written as attributes and the items as
 * repeated elements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Garranix.Tools
{

    [XmlRoot]
    public class CheckList<T>
    {
        [XmlAttribute]
        public FailWhen FailWhen { get; set; }

        [XmlAttribute]
        public bool OnlyWarn { get; set; }

        [XmlAttribute]
        public string FailureMessage { get; set; }

        readonly List<T> _list;

        [XmlElement]
        public T[] Elements
        {
            get { return _list.ToArray() ;}
            // Appends rather than replaces, so setting Elements twice keeps both sets of items; a
            // null array is ignored.
            set { if (value!=null) _list.AddRange(value) ;}
        }

        

        public void Add(T item)
        {
            _list.Add(item);
        }

        public int Count
        {
            get
            {
                return Elements.Length;
            }
        }

        public CheckList()
        {
            _list = new List<T>();
            FailWhen = FailWhen.Never;
            OnlyWarn = false;
            FailureMessage = "Failed";
        }

    }
}
