using dorsato.root;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace dorsato.ToolBox
{
    /// <summary>
    /// A container placed around a PropertyBag instance to
    /// encapsulate and allow for data markup. Allows for Name, DataContract 
    /// and XmlNs values to be persisted in slightly customized JSON/XML.
    /// 
    /// This class' primary purpose is to serialize a PropertyBag to external representations
    /// like XML or Json where the type information, namespace info and information about
    /// the properties needs to be included.
    /// 
    /// The difference between this and a pure PropertyBag is the present of this container
    /// including name and namespace information that helps rehydrate the the data it in a 
    /// way that the original deserialized object was provided as. The Property Bag itself
    /// only holds the minimum 'content only' information.
    /// 
    /// Think of these classes like this:
    /// CONATINER : BAG : PROPERTIES
    /// 
    /// and in JSON/XML speak:
    /// container/Bag/properties
    /// </summary>
    [System.Runtime.Serialization.DataContract(Namespace = "")]
    public class PropertyBagContainer
    {
        #region Properties

        /// <summary>
        /// Created up front so the name constructors can set _bag.Name without a check. The Bag
        /// setter can still replace it with null; Name, Clear and
        /// PropertyBagExcludingNullValueItems allow for that.
        /// </summary>
        protected PropertyBag _bag = new PropertyBag();

        /// <summary>
        /// The Name of this Container if used. Mainly used for
        /// Serialization ancillary data.
        /// </summary>
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        public string Name
        {
            // Yields null rather than throwing when Bag was set to null.
            get { return _bag != null ? _bag.Name : null; }
            set
            {
                // Naming a container whose bag was set to null first gives it a new, empty bag.
                if (_bag == null)
                    _bag = new PropertyBag();
                _bag.Name = value;
            }
        }


        /// <summary>
        /// The PropertyBag holding the data of this container.
        /// </summary>
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = true, Name = "Bag")]
        public PropertyBag Bag
        {
            get { return _bag; }
            set { _bag = value; }
        }

        /// <summary>
        /// Returns a new property bag excluding any items that have null values.
        /// </summary>
        public PropertyBag PropertyBagExcludingNullValueItems
        {
            get { return _bag != null ? _bag.ExcludingNullValueItems : null; }
        }
        #endregion

        #region Constructors & Core Load Code

        public PropertyBagContainer() { }

        /// <summary>
        /// Constructors that allows you to provide name information
        /// </summary>
        /// <param name="name"></param>
        public PropertyBagContainer(string name)
        { _bag.Name = name; }

        /// <summary>
        /// Constructors that allows you to provide name and namespace information
        /// </summary>
        /// <param name="name"></param>
        /// <param name="xmlnsPrefix"></param>
        public PropertyBagContainer(string name, string xmlnsPrefix)
        {
            _bag.Name = name;
            _bag.XmlnsPrefix = xmlnsPrefix;
        }

        /// <summary>
        /// Constructor that takes another container and makes
        /// a copy of it        
        /// </summary>
        /// <param name="other"></param>
        /// <param name="copyChildren">If true makes a full copy including items that are nested propert bags.</param>
        public PropertyBagContainer(PropertyBagContainer other, bool copyChildren)
        {
            // A null source leaves the empty bag from the field initializer in place.
            CopyOther(other, copyChildren);
        }


        private void CopyOther(PropertyBagContainer other, bool copyChildren)
        {
            if (other == null || other == this)
                return;
            // copyChildren is passed to the PropertyBag copy constructor, which decides how deep
            // the copy goes.
            _bag = new PropertyBag(other._bag, copyChildren);
        }


        #endregion

        #region Serialization

        /// <summary>
        /// Returns this instance as JSON using the standard DataContractJsonSerializer
        /// Note to work the class has to at a minimum have 
        ///  [DataContract][DataMember] set
        /// </summary>
        /// <returns></returns>
        public string GetDataContractJsonString()
        {
            // Uses the runtime type, so a derived container is written with its own data contract
            // and must carry [DataContract] itself.
            var ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(this.GetType());

            string ret;
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                ser.WriteObject(ms, this);
                ms.Position = 0;
                // The serializer writes UTF-8 to the stream, so the buffer is decoded as UTF-8.
                ret = System.Text.Encoding.UTF8.GetString(ms.ToArray());
            }

            return ret;
        }

        /// <summary>
        /// Returns this instance as XML using the standard DataContractSerializer
        /// Note to work the class has to at a minimum have the 
        /// full class tagged using [DataContract]
        /// and any non-optional members as [DataMember]
        /// </summary>
        public string GetDataContractXmlString()
        {

            var ser = new System.Runtime.Serialization.DataContractSerializer(this.GetType());

            string ret;
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                ser.WriteObject(ms, this);
                ms.Position = 0;
                ret = System.Text.Encoding.UTF8.GetString(ms.ToArray());
            }
            return ret;
        }

        /// <summary>
        /// Returns this instance as JSON using the standard DataContractJsonSerializer as a byte array
        /// Note to work the class has to at a minimum have 
        ///  [DataContract][DataMember] set
        /// </summary>
        /// <returns></returns>
        public byte[] GetDataContractJsonBytes()
        {
            var ret = GetDataContractJsonString();
            var bytes = System.Text.Encoding.UTF8.GetBytes(ret);
            return bytes;
        }

        /// <summary>
        /// Returns this instance as XML using the standard DataContractSerializer as byte array
        /// Note to work the class has to at a minimum have the 
        /// full class tagged using [DataContract]
        /// and any non-optional members as [DataMember]
        /// </summary>
        public byte[] GetDataContractXmlBytes()
        {
            var ret = GetDataContractXmlString();
            var bytes = System.Text.Encoding.UTF8.GetBytes(ret);
            return bytes;
        }
        #endregion 

        #region Parsing

        /// <summary>
        /// Adds a parsed child to the parent. If the child's bag holds exactly one property whose
        /// name equals the child container's name, that property is added as it is. Otherwise the
        /// whole child bag is added as one nested property under elemntName.
        /// </summary>
        private static void ExtractPropertyValue(PropertyBagContainer parentContainer,
                                                 PropertyBagContainer childContainer,
                                                 string elemntName,
                                                 ObjProperty parent = null)
        {
            if (parentContainer == null || childContainer == null)
                return;

            ObjProperty singleBagResult = childContainer.Bag.Count == 1 ? childContainer.Bag[0] : null;

            // No children 
            if (singleBagResult != null && singleBagResult.Name == childContainer.Name)
            {
                parentContainer.Bag.Add(singleBagResult);
                return;
            }


            parentContainer.Bag.Add(elemntName, null,
                                    childContainer.Bag,
                                    allowDuplicateNamesArray: false,
                                    parent: parent,
                                     isReadOnly: false);
        }

        /// <summary>
        /// A bag with exactly one item whose value is neither a PropertyBag nor a container is
        /// stored as the target's Value; note that the item itself is stored, not its value. Any
        /// other bag, including an empty one, becomes Children.
        /// </summary>
        private static void ExtractPropertyValue(ObjProperty targetProperty, PropertyBag bag)
        {
            if (targetProperty == null || bag == null)
                return;

            ObjProperty bagResult = bag.Count == 1 ? bag[0] : null;

            // No children simply return value
            if (bagResult != null && !(bagResult.Value is PropertyBag) && !(bagResult.Value is PropertyBagContainer))
            {
                targetProperty.Value = bagResult;
                return;
            }

            targetProperty.Children = bag;
        }

        /// <summary>
        /// Clears the container by clearing out the data bag.
        /// </summary>        
        public void Clear()
        {
            if (_bag == null)
                return;
            _bag.Clear();
        }


        /// <summary>
        /// Always returns a container, and a null obj gives one with an empty bag. The object is
        /// stored whole as a single property named after its runtime type, not split into its
        /// members.
        /// </summary>
        public static PropertyBagContainer ParseObject(object obj, ObjProperty parent)
        {
            PropertyBagContainer bag = new PropertyBagContainer();

            if (obj == null)
                return bag;

            ParseObjectProperties(obj, bag, parent);

            return bag;
        }


        /// <summary>
        /// Adds obj as one property named after its runtime type name, for example "Customer". The
        /// property is read-only only when parent is read-only.
        /// </summary>
        private static ObjectStatus ParseObjectProperties(object obj, PropertyBagContainer bagObject, ObjProperty parent)
        {
            ObjectStatus resultStatus = new ObjectStatus();

            string meth = XObjectInfo.GetPropertyName(() => ParseObjectProperties(null, null, null));
            if (obj == null || bagObject == null)
            {
                resultStatus.AddError(meth + ": input Object or target bag is null");
                return resultStatus;
            }

            Type objtype = obj.GetType();
            string objTypeName = objtype.Name;

            bool isReadOnly = (parent != null && parent.IsReadOnly);
            // The container normally already has the bag from its field initializer; a new bag is
            // created only if Bag was set to null.
            if (bagObject.Bag == null)
                bagObject.Bag = new PropertyBag(objTypeName);

            bagObject.Bag.Add(
                new ObjProperty(objTypeName, obj,
                                true, parent, false, 0, isReadOnly, objtype
                                ));
            resultStatus.AddSuccess(meth + ": parsed object of type '" + objTypeName + "' ok.");

            return resultStatus;
        }

        /// <summary>
        /// Reads every attribute of xnode into a new bag named after the element. A null node gives
        /// an empty, unnamed bag.
        /// </summary>
        private static PropertyBag ParseXmlNodeAttributes(System.Xml.Linq.XElement xnode, ObjProperty parent)
        {
            PropertyBag bag = new PropertyBag();
            if (xnode == null)
                return bag;

            bag.Name = xnode.Name.ToString();
            foreach (var att in xnode.Attributes())
            {
                string fullStr = att.ToString();
                string[] splitted = fullStr.Split(new char[] { '=' });
                string name = splitted[0].Trim();
                // att.Value is the unescaped value, so "&amp;" arrives as "&".
                bag.Add(name,
                          null,
                          att.Value,
                          allowDuplicateNamesArray: false,
                          parent: parent,
                          isAttribute: true);
            }
            return bag;
        }

        /// <summary>
        /// The stream is rewound first, so it must be seekable, and it is always closed afterwards,
        /// on success too. Any failure, including a non-seekable stream or malformed XML, returns
        /// an empty container. parseSiblings and parent are not passed on: the root is parsed with
        /// siblings on and no parent.
        /// </summary>
        public static PropertyBagContainer ParseXml(System.IO.Stream stream, bool parseSiblings, ObjProperty parent,
                                                    System.Threading.CancellationToken? cancelToken = null)
        {
            PropertyBagContainer bagContainer = new PropertyBagContainer();

            if (stream == null)
                return bagContainer;

            System.Xml.Linq.XDocument document = null;

            try
            {
                stream.Position = 0;
                System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                settings.IgnoreWhitespace = true;
                // DTDs are skipped and no resolver is set, so no DTD or external entity is fetched
                // while loading.
                settings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
                settings.XmlResolver = null;
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream, settings))
                    document = System.Xml.Linq.XDocument.Load(reader);
            }
            catch (System.Exception)
            {
                return bagContainer;
            }
            finally
            {
                CloseStream(stream);
            }
            return ParseXml(document.Root, true, null, cancelToken);
        }


        /// <summary>
        /// Extracts a text 'value' from an XElement Node that potentially contains CDATA or other CR Text blocks
        /// </summary>
        /// <param name="xelement"></param>
        /// <returns></returns>        
        static string ExtractTextValue(System.Xml.Linq.XElement xelement)
        {
            if (xelement == null)
                return "";
            var textNode = xelement.Nodes().OfType<System.Xml.Linq.XText>().FirstOrDefault();
            var nextNode = textNode == null ? null : textNode.NextNode;
            var textValue = textNode == null ? "" : textNode.Value;

            while (nextNode != null)
            {
                string str = nextNode as System.Xml.Linq.XText == null ? null : (nextNode as System.Xml.Linq.XText).Value;
                if (!string.IsNullOrEmpty(str))
                {
                    if (textValue.Length > 0)
                        textValue += " ";
                    textValue += str;
                }
                nextNode = nextNode.NextNode;
            }

            return textValue;
        }

        /// <summary>
        /// A missing token counts as not cancelled.
        /// </summary>
        static bool IsCancelled(System.Threading.CancellationToken? cancelToken)
        {
            return cancelToken == null
                    ? false : cancelToken.Value.IsCancellationRequested;

        }

        /// <summary>
        /// Recursive parser that takes an XElement Node and parses it into a PropertyBag Container including child elements.
        /// </summary>
        /// <param name="xnode"></param>
        /// <param name="parseSiblings">Determines whether siblings of elemet are parsed</param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static PropertyBagContainer ParseXml(System.Xml.Linq.XElement xnode, bool parseSiblings, ObjProperty parent,
                                                     System.Threading.CancellationToken? cancelToken = null)
        {
            if (xnode == null)
                return null;

            string prefix = xnode.GetPrefixOfNamespace(xnode.Name.Namespace);
            string name = xnode.Name.LocalName;

            PropertyBagContainer currentContainer = new PropertyBagContainer(name, prefix);

            ObjProperty currentParent = new ObjProperty(prefix, name, parent, false);

            PropertyBagContainer attributesContainer = new PropertyBagContainer("_docAttributes_", "");
            PropertyBagContainer allProps = new PropertyBagContainer("Properties", prefix);

            // parse this node's attributes
            attributesContainer.Bag = ParseXmlNodeAttributes(xnode, currentParent);
            if (IsCancelled(cancelToken))
                return currentContainer;

            if (attributesContainer.Bag.Count > 0)
            {
                // Append attributes to current container
                if (xnode.Parent == null)
                {
                    currentContainer.Bag.Add("_docAttributes_",
                                null, attributesContainer.Bag, false, currentParent, true);

                }
                else
                {
                    // Just add all attributes to the current Property values.
                    foreach (ObjProperty p in attributesContainer.Bag)
                    {
                        // Attributes of non-root elements are flattened into the element's own bag
                        // and marked with XAttribute as their source type.
                        p.SourceDataType = typeof(System.Xml.Linq.XAttribute);
                        currentContainer.Bag.Add(p);
                    }
                    // Element text is kept as "XElementValue" only on this path, that is, for
                    // non-root elements that have attributes.
                    string nodeVal = ExtractTextValue(xnode);
                    if (!string.IsNullOrEmpty(nodeVal))
                        currentContainer.Bag.Add(new ObjProperty("XElementValue", nodeVal, false, currentParent, false, 0, false, xnode.GetType()));
                }
            }

            // Handle trivial handling - No children elements
            if (!xnode.HasElements)
            {
                // Add anything if we have no attributes (handled earlier)
                if (currentContainer.Bag.Count <= 0)
                {
                    // A leaf with no attributes is stored as currentParent itself, carrying the
                    // element's text. A leaf with attributes keeps only what was added above.
                    currentParent.SourceDataType = xnode.GetType();
                    currentParent.Value = xnode.Value;
                    // Add the Simple Value - this case is for root parsing
                    currentContainer.Bag.Add(currentParent);
                }
                return currentContainer;
            }

            // Only child elements are visited; text mixed in beside them is not read here.
            var cnodes = xnode.Nodes().Where(item => item.NodeType == System.Xml.XmlNodeType.Element);
            foreach (System.Xml.Linq.XNode node in cnodes)
            {
                string nodename = node.NsPrefixedName();
                // Children are parsed with parseSiblings false because this loop already visits
                // each one. Passing true would parse every later sibling a second time.
                PropertyBagContainer childbag = ParseXml((System.Xml.Linq.XElement)node, false, currentParent, cancelToken);
                if (IsCancelled(cancelToken))
                    return currentContainer;
                if (childbag == null || childbag.Bag == null || childbag.Bag.Count <= 0)
                    continue;

                ExtractPropertyValue(allProps, childbag, nodename, currentParent);
            }

            // Child elements are collected separately and appended last, so attributes come before
            // elements in the bag.
            currentContainer.Bag.AddRange(allProps.Bag);

            // Parse all siblings if parseSiblings == true.
            if (parseSiblings)
            {
                System.Xml.Linq.XNode sib = xnode.NextNode;
                while (sib != null)
                {
                    var sibelem = sib as System.Xml.Linq.XElement;
                    if (sibelem != null)
                    {
                        PropertyBagContainer sibbag = ParseXml(sibelem, false, currentParent, cancelToken);
                        if (IsCancelled(cancelToken))
                            return currentContainer;

                        if (sibbag != null && sibbag.Bag != null && sibbag.Bag.Count > 0)
                        {
                            ExtractPropertyValue(currentContainer, sibbag, sibelem.Name.ToString(), currentParent);

                        }

                    }
                    sib = sib.NextNode;
                }
            }

            return currentContainer;
        }


        /// <summary>
        /// Returns the part after the first colon: "a:b" gives "b", "a:b:c" also gives "b", "b"
        /// stays "b", and null or "" gives "".
        /// </summary>
        private static string PropertyLocalName(string propertyFullName)
        {
            if (string.IsNullOrEmpty(propertyFullName))
                return "";
            string[] nodes = propertyFullName.Split(new char[] { ':' });
            if (nodes.Length >= 2)
                return nodes[1];
            return nodes[0];
        }
        #endregion

        #region Xml Output

        /// <summary>
        /// Converts this BagObject into an XML Element representation that can
        /// be embedded into another XML document
        /// </summary>
        /// <returns>XElement or null</returns>
        public System.Xml.Linq.XElement ToXmlElement(bool ommitNamespaces = false, System.Threading.CancellationToken? cancelToken = null)
        {
            if (_bag == null)
                return null;
            var stream = new System.IO.MemoryStream();
            var writer = new System.IO.StreamWriter(stream);
            var attributesObj = _bag["_docAttributes_"];
            System.Xml.Linq.XDocument doc;

            string hdr = "<" + XmlName;
            writer.Write(hdr);

            if (attributesObj != null && attributesObj.Children != null)
            {
                foreach (var p in attributesObj.Children)
                {
                    string val = p.Value == null ? "" : ObjProperty.XmlString(p.Value.ToString(), true);
                    hdr = " " + p.Name + "=\"" + val + "\"";
                    writer.Write(hdr);
                }
            }

            hdr = ">";
            writer.Write(hdr);

            hdr = _bag.ToXmlstring(false, 0, ommitNamespaces);
            hdr += "</" + XmlName + ">";
            writer.Write(hdr);

            // The writer must be flushed before rewinding; otherwise its buffered text never
            // reaches the stream and Load sees a partial document.
            writer.Flush();
            stream.Flush();

            stream.Position = 0;

            if (IsCancelled(cancelToken))
            {
                CloseStream(stream);
                return null;
            }
            try
            {

                System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                settings.IgnoreComments = true;
                settings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
                doc = System.Xml.Linq.XDocument.Load(stream);
                if (IsCancelled(cancelToken))
                    return null;
            }
            catch (System.Exception)
            {
                return null;
            }
            finally
            {
                CloseStream(stream);
            }

            // The parsed document holds one root, the element written above.
            return doc.Elements().First();
        }

        /// <summary>
        /// Returns the pretty printed Outer Xml as a single string
        /// including the current start element, all attributes,
        /// and all elements in this bag
        /// </summary>
        public string XmlString
        {
            get
            {
                // When the generated text is not well-formed, the parser's error message is
                // returned in place of XML, and both are plain strings.
                string unformattedXml = GetXmlString();

                System.Xml.Linq.XDocument doc = null;
                try
                {
                    doc = System.Xml.Linq.XDocument.Parse(unformattedXml);
                }
                catch (System.Exception ex)
                {
                    return ex.Message;
                }

                return doc.ToString(System.Xml.Linq.SaveOptions.None);
            }
        }

        /// <summary>
        /// Returns an XML string based on the current container
        /// </summary>
        /// <param name="ommitNamespaces"></param>
        /// <returns></returns>
        private string GetXmlString(bool ommitNamespaces = false)
        {
            var attributesObj = _bag["_docAttributes_"];

            string result = "";
            string name = XmlName;
            // XmlName already substitutes "propertyNode" for an empty bag name, so "rootContainer"
            // applies only if that still comes back blank.
            name = string.IsNullOrWhiteSpace(name) ? "rootContainer" : name;
            result += "<" + name;

            if (attributesObj != null && attributesObj.Children != null)
            {
                foreach (ObjProperty p in attributesObj.Children)
                {
                    // A nameless attribute is written as "propertyAttribute" so that the start tag
                    // still has an attribute name.
                    string label = string.IsNullOrEmpty(p.Name) ? "propertyAttribute" : p.Name;
                    string res = " " + ObjProperty.XmlString(label) + "=\"" + p.ValueXmlString + "\"";
                    result += res;
                }
            }
            result += ">";
            string returnResult = result + _bag.ToXmlstring(false, 0, ommitNamespaces);


            returnResult += "</" + name + ">";
            return returnResult;
        }



        public string XmlName
        {
            get
            {
                // An empty or null bag name becomes "propertyNode" before it is passed to
                // ObjProperty.XmlString. Requires a non-null bag.
                string nodeName = string.IsNullOrEmpty(_bag.Name) ? ObjProperty._defaultPropertyNodeName : _bag.Name;
                return ObjProperty.XmlString(nodeName);
            }
        }


        private static void CloseStream(System.IO.Stream stream)
        {
            if (stream != null)
                stream.Close();
        }
        #endregion

        #region Diagnostic

        /// <summary>
        /// Writes each top-level property at indent level 1, and ObjProperty.Dump handles anything
        /// nested. A null writer is ignored, but Bag must not be null.
        /// </summary>
        public virtual void Dump(System.IO.StreamWriter writer)
        {
            if (writer == null)
                return;
            writer.WriteLine("Bag container:");
            foreach (var p in Bag)
                p.Dump(writer, 1);
        }
        #endregion
    }
}
