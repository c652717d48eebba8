using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace dorsato.ToolBox
{
    /// <summary>
    /// A named list of ObjProperty entries: the content of a PropertyBagContainer
    /// and the children of an ObjProperty. Data contract output writes it as an array.
    /// </summary>
    public class PropertyBag : List<ObjProperty>
    {
        #region Constructors
        public PropertyBag() { }

        public PropertyBag(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Copies the name, the prefix and the entries of other. With copyChildren each entry
        /// is copied, nested bags included; without it the same entries are held.
        /// A null other gives an empty bag.
        /// </summary>
        public PropertyBag(PropertyBag other, bool copyChildren)
        {
            if (other == null)
                return;

            _name = other._name;
            _xmlnsPrefix = other._xmlnsPrefix;
            if (copyChildren)
                AddRange(other.Select(entry => new ObjProperty(entry)));
            else
                AddRange(other);
        }
        #endregion

        #region Properties
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _xmlnsPrefix;
        public string XmlnsPrefix
        {
            get { return _xmlnsPrefix; }
            set { _xmlnsPrefix = value; }
        }

        /// <summary>
        /// The first entry whose Name equals name, else null.
        /// </summary>
        public ObjProperty this[string name]
        {
            get { return this.FirstOrDefault(i => i.Name == name); }
        }

        /// <summary>
        /// A new bag of the same name and prefix holding the entries whose Value is not null.
        /// Entries with children stay.
        /// </summary>
        public PropertyBag ExcludingNullValueItems
        {
            get
            {
                PropertyBag bag = new PropertyBag(_name) { XmlnsPrefix = _xmlnsPrefix };
                bag.AddRange(this.Where(i => i.HasChildren || i.Value != null));
                return bag;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds an entry holding value as it is, not expanded; a PropertyBag value becomes the
        /// entry's Children. The entry goes after any others of the same name.
        /// </summary>
        public void Add(string name, string attributeName, object value, bool allowDuplicateNamesArray,
                        ObjProperty parent, bool isAttribute = false, bool isReadOnly = false)
        {
            Add(name, attributeName, value, false, parent, isAttribute, 0, null, isReadOnly);
        }

        /// <summary>
        /// Adds an entry built by the expanding ObjProperty constructor.
        /// </summary>
        public void Add(string name, string attributeName, object value, bool transformObject,
                        ObjProperty parent, bool isAttribute, int nestLevel, Type sourceType, bool isReadOnly)
        {
            Add(new ObjProperty(name, value, transformObject, parent, isAttribute, nestLevel, isReadOnly, sourceType) { AttributeName = attributeName });
        }

        /// <summary>
        /// Each entry as XML, in order. Attribute entries are left out, since their parent
        /// writes them into its start tag.
        /// </summary>
        public string ToXmlstring(bool indent = false, int nestLevel = 0, bool ommitNamespaces = false)
        {
            string xml = "";
            foreach (ObjProperty entry in this.Where(i => !i.IsXmlAttribute))
                xml += entry.ToXmlstring(indent, nestLevel, ommitNamespaces);
            return xml;
        }

        /// <summary>
        /// Dumps each entry at nestLevel. A null writer writes nothing.
        /// </summary>
        public void Dump(StreamWriter writer, int nestLevel = 0)
        {
            if (writer == null)
                return;
            foreach (ObjProperty entry in this)
                entry.Dump(writer, nestLevel);
        }
        #endregion
    }
}
