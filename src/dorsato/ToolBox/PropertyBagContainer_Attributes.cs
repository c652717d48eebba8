using System;

namespace dorsato.ToolBox
{
    /// <summary>
    /// PropertyName attribute that allows for assignment of custom
    /// or different property names
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class PropertyNamesAttribute : Attribute
    {
        /// <summary>
        /// AllowMultiple is set, so one property can carry several of these, each giving another
        /// name.
        /// </summary>
        public PropertyNamesAttribute(string name)
        {
            _name = name;
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }


    /// <summary>
    /// A property marked with this attribute is completely ignored
    /// and is not set or extracted as part of the serialization
    /// process.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property,AllowMultiple = false)]
    public class PropertyBagIgnoreAttribute : Attribute
    {
        /// <summary>
        /// Carries no data; its presence alone marks the property, and it may appear only once.
        /// </summary>
        public PropertyBagIgnoreAttribute() { }
    }
}
