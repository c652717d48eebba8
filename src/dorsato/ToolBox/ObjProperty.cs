using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Globalization;
using System.ComponentModel;
using System.Reflection;
using System.Security;
using System.Xml;
using System.IO;
using System.Runtime.Serialization;
using System.Data.Common;
using System.Data;

namespace dorsato.ToolBox
{
    [DataContract(Namespace="")]
    public class ObjProperty : dorsato.root.XObjectNotifier
    {

        private void InitInstance()
        {           
        }

        public const string _defaultBagDataTableName = "dataTable";
       public const string _defaultDatareaderBagName = "dataReader";
       public const string _defaultDataRowItemName = "row";
       public const string _defaultDataRecordBagName = "rowData";

        private const string _noNameSymbole = "•";
        internal const string _defaultPropertyNodeName = "propertyNode";


       private static bool _accessPrivateMembers = false;
       private static bool _usePropertyNamesForOutput = true;
        
        private static int _max_nest_level = 8;
        private const string const_default_assign_string = "=";
        private static int _max_max_nest_level = 32;

        // default list of known Microsoft types we can include
        // all other System Types are excluded and 
        // converted to 'flat string' property nodes
        private static List<string> _forceIncludeSystemTypes = 
                            new List<string>() {"System.Collections.Generic.List`1" };


        /// <summary>
        /// List of all system types that are to be 
        /// excluded from processing as object structures and 
        /// dumped into flat string properties.
        /// </summary>
        private static List<string> _exludedTypes = new List<string>();


        /// <summary>
        /// List of assembly names to exclude.
        /// Types of these assemblies are 
        /// excluded from expansion - so their 
        /// properties show up as flat values.
        /// </summary>
        private static List<string> _exludedAssemblies =
                        new List<string>();


        /// <summary>
        /// Explicitly try to include known
        /// system assemblies in the property tree 
        /// </summary>
        private static List<string> _forceIncludeSystemAssemblies =
                      new List<string>();


        /// <summary>
        /// This list contains all the known    
        /// system types that will be seen as 
        /// value types when building object 
        /// trees.
        /// 
        /// If a property type is found in this list it is rendered
        /// as a 'flat' value.
        /// 
        /// If a property type is not found in this list the ObjProperty
        /// engine will try to recurse into the property object and turn
        /// the object into a PropertyBag with Name value pairs generated
        /// from each of the object properties.
        /// This allows for a rich tree view that can be rendered of all 
        /// properties of a complex object well past the 'first-level'.
        /// 
        /// NOTE: The property engine will still cross into other assemblies and 
        ///       system types by default if assemblies are not explicitly excluded
        /// </summary>
        private static string[] _knownTypes =
            {
                typeof(char).FullName ,
		typeof (string).FullName ,
		typeof (Int16).FullName ,
		typeof (Int32).FullName ,
		typeof (Int64).FullName ,
		typeof (IntPtr).FullName ,
		typeof (bool).FullName ,
		typeof (byte).FullName ,
		typeof (DateTime).FullName ,
		typeof (DateTimeOffset).FullName ,
		typeof (decimal).FullName ,
		typeof (double).FullName ,
		typeof (Enum).FullName ,
		typeof (Guid).FullName ,
		typeof (RuntimeFieldHandle).FullName ,
		typeof (RuntimeMethodHandle).FullName ,
		typeof (RuntimeTypeHandle).FullName ,
		typeof (SByte).FullName ,
		typeof (Single).FullName ,
		typeof (TimeSpan).FullName ,
		typeof (UInt16).FullName ,
		typeof (UInt32).FullName ,
		typeof (UInt64).FullName ,
		typeof (UIntPtr).FullName ,
		typeof (ValueType).FullName ,
		typeof (DBNull).FullName,
		typeof (ModuleHandle).FullName,
		typeof (PlatformID).FullName ,
		typeof (RuntimeArgumentHandle).FullName ,
		           
		"System.Globalization.",
		"System.Reflection."

            };

        public ObjProperty()
        {
            InitInstance();
        }

                /// <summary>
        /// Constructor used when inheriting 
        /// from the class. Assigns the
        /// name and parent property.
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="parent">Parent object of this propety</param>
        /// <param name="isXmlAttribute">Whether the preoprty is rendered as an attribute</param>
        public  ObjProperty(string name, ObjProperty parent, bool isXmlAttribute)
        {
            InitInstance();

            Name = name;
            _parent = parent;
            _isXmlAttribute = isXmlAttribute;
        }

        public ObjProperty(string xmlns, string name, ObjProperty parent, bool isXmlAttribute)
        {
            InitInstance();

            _xmlns = xmlns;
            Name = name;
            _parent = parent;
            _isXmlAttribute = isXmlAttribute;
        }


        #region validator
        protected IPropertyValueValidator _validator;

        public IPropertyValueValidator ValueValidator
        {
            get { return _validator;  }
            set 
            {
                if (value == _validator)
                    return;

                _validator = value;
                NotifyPropertyChanged(() => ValueValidator);
            }
        }
        #endregion validator

        #region static property tests
        /// <summary>
        /// Returns true or false depending whether a property value is in one of the system assemblies
        /// Useful for determining whether an object property should be shredded for data expansion
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsSystemType(Type type)
        {
	        // A null type leaves the assembly name empty. The null checks below then treat it as a
	        // system type, so a null value is never expanded.
	        string asmName = type == null? "" : type.GetAssemblyForType().FullName;

            if (type != null)
            {
                // first check if this the type or assembly is excluded
                if (_exludedTypes.Any(i => i == type.FullName) ||
                    _exludedAssemblies.Any(a => a == asmName))
                    return true;
            }
            // A force-included assembly, or a type whose full name starts with a force-included
            // type name, skips the value-type, known-type and GAC checks, so it is always
            // expanded unless excluded above.
            if (type != null && (_forceIncludeSystemAssemblies.Any( i=> i == asmName) ||
                                 _forceIncludeSystemTypes.Any(i => type.FullName.StartsWith(i))))
                    return false;
             
            if (type == null ||              
                type.IsValueType)
                return true;
            
            // check if our type is in our the known type list
            // this includes all other types since we 
            // know pretty much what non-enumerable type
            // entries are
            foreach(string x in _knownTypes)
            {
                // Substring match, not equality. "System.Globalization." and "System.Reflection."
                // therefore flatten every type in those namespaces, and "System.Int32" also
                // matches "System.Int32[]".
                if( type.FullName.Contains( x))
                    return true;
            }

            // this is an enumeration so it can have sub items
            // return false as it's not a system type - this will
            // force shredding into named properties
            if( typeof(IEnumerable).IsAssignableFrom(type) ||
                type.GenericTypeArguments.Length > 0)
                return false;

            // Types that are not in the known list but are loaded from the GAC are kept flat.
            if( type.Assembly.GlobalAssemblyCache)
                return true;

            return false;
        }

        /// <summary>
        /// Overload of IsSystemType that handle
        /// null value objects which won't expose a type
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsSystemType(object value)
        {
	        Type type = value?.GetType();
            
            return IsSystemType(type);
        }
        #endregion

        /// <summary>
        /// This constructor may expand the value into a child tree, depending on transformObject
        /// and IsSystemType.
        /// </summary>
        public  ObjProperty(string name, object value, bool transformObject, ObjProperty parent, 
                              bool isXmlAttribute, int nestLevel, bool isReadonly = false, Type sourceType = null)
        {
            InitInstance();

            _name = name;
            _parent = parent;
            _isXmlAttribute = isXmlAttribute;
            _isReadOnly = isReadonly;
            _sourceDataType = sourceType;

	        // With transformObject false the value is stored as is, whatever its type.
	        bool buildCompositeObject = transformObject? !IsSystemType(value):false;

            // At or past the nest limit the value is stored as its ToString() text rather than the
            // object, so deep graphs end in strings. For example, with MaxNestLevel 8 a node built
            // at level 8 holds a string.
            if (nestLevel >= ObjProperty._max_nest_level ) // prevent endless recursion
            {
                _value = value == null ? null : value.ToString();
                
                return;
            }            
            ExtractObjectValue(value,buildCompositeObject,nestLevel);
        }

        private void ExtractObjectValue(object value ,bool buildCompositeObject,int nestLevel)
        {
            // if not structural dump value into Value as is (simple only case)           
            if ( value == null || value is string ||
                     !buildCompositeObject || nestLevel >= ObjProperty._max_nest_level)
            {
                    _value = value;
                return;
            }


            IEnumerable enumObj;
            // Strings are excluded first because a string is IEnumerable<char> and would otherwise
            // be split into characters.
            enumObj = value is string ? null : value as IEnumerable;
            if (enumObj == null)
                enumObj = value is string ? null : value as IEnumerable<object>;

            if (enumObj != null)
            {
                PropertyBag bag1 = new PropertyBag(_name);

                List<PropertyBag> subBags = new List<PropertyBag>();

                foreach (object subObj in enumObj)
                {
                    // Each element is named by its runtime type name, so a list of ints gives
                    // children all named "Int32". A null element has no name and holds no value.
                    string bagName = subObj?.GetType().Name;

                    if (IsSystemType(subObj))
                        bag1.Add(new ObjProperty(bagName,subObj, false, this, false, nestLevel + 1));                        
                    else
                    {
                        PropertyBag subBag = ObjProperty.Object2PropertyBag(subObj, bagName, this, nestLevel + 1);
                        if (subBag != null)
                            subBags.Add(subBag);
                    }
                }

                // Flat elements (strings, numbers, dates ...) are added while enumerating, composite
                // elements only afterwards. The child order is therefore all flat elements first,
                // then all other elements, not the source order.
                foreach (PropertyBag bag in subBags)
                {
                    bag1.Add(new ObjProperty(bag.Name, bag, false, this, false, nestLevel + 1) );
                }

                _value = bag1;
                return;
            }

            // A non-enumerable object becomes a bag of its properties, one level deeper.
            _value = Object2PropertyBag(value, _name, this, nestLevel + 1);
       }

        public  ObjProperty( string name, object value, string assignOperator, ObjProperty parent,
                              bool isXmlAttribute = false , bool isReadOnly = false, Type sourceType = null )
        {
            InitInstance();

            _name = name;
            _value = value;
            _sourceDataType = sourceType;
            _assignOperator = assignOperator;
            _parent = parent;
            _isXmlAttribute = isXmlAttribute;
            _isReadOnly = isReadOnly;
        }
        public ObjProperty(ObjProperty other)
        {
            InitInstance();

            CopyOther(other);
        }

        public void CopyOther(ObjProperty other)
        {
            // The null and self checks keep a node from overwriting itself or failing on a null
            // source.
            if (other == null || other == this)
                return;

            _name = other._name;
            _attributeName = other._attributeName;
            _assignOperator = other._assignOperator;
            _description = other._description;
            _choice_list = other._choice_list;
            _isXmlAttribute = other._isXmlAttribute;
            _isReadOnly = other._isReadOnly;
            _sourceDataType = other._sourceDataType;

	        // A child bag goes through PropertyBag's copy constructor, so the copy does not hold
	        // the same bag instance as the source. Other values are assigned by reference.
	        var bag =other._value as PropertyBag;
	        if( bag != null)
		        _value = new PropertyBag(bag,true);
	        else
		        _value = other._value;
        }

        #region properties


        protected string _assignOperator = const_default_assign_string;
        public string AssignOperator
        {
            get { return _assignOperator; }
            set
            {
                if (value == null || value == this._assignOperator)
                    return;

                this._assignOperator = value;
                NotifyPropertyChanged(() => AssignOperator);
            }
        }


        protected PropertyBag _choice_list;
        public PropertyBag  ChoiceList
        {
            get { return _choice_list; }
            set
            {
                if (value == this._choice_list)
                    return;

                _choice_list = value;
                NotifyPropertyChanged(() => ChoiceList);
            }
        }

        protected string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                if (value == this._description)
                    return;

                _description = value;
                NotifyPropertyChanged(() => Description);
            }
        }


        protected string _name;
        protected string _xmlns;
        public string XmlnsPrefix
        {
            get { return _xmlns; }
            set
            {
                if (value == _xmlns)
                    return;

                _xmlns = value;
                NotifyPropertyChanged(() => XmlnsPrefix);
                NotifyPropertyChanged(() => Name);

            }
        }

        public string LocalName
        {
            get { return _name; }
            set
            {
                if (value == _name)
                    return;

                // strip off a potential namespace
                var ix = string.IsNullOrEmpty(value) ? -1 : value.LastIndexOf(':');
                if (string.IsNullOrEmpty(XmlnsPrefix) && ix > -1)
                {
                    // Setting the prefix through the property also raises its change
                    // notifications.
                    XmlnsPrefix = value.Substring(0, ix);
                    _name = value.Substring(ix + 1);
                    NotifyPropertyChanged(() => LocalName);
                    NotifyPropertyChanged(() => Name);
                }
                else
                    _name = value;
            }
        }

        /// <summary>
        /// Name of this node. To use this properlty specify
        /// the usepropertyNamesForOutput flag and specify
        /// PropertyNamesAttribute and Custom Property names that 
        /// should be exposed on export.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "name")]
        public string OutputName
        {
            get
            {
                // When output names are enabled globally, a non-empty attribute name replaces the
                // real name for serialization only.
                if (_usePropertyNamesForOutput == true &&
                    !string.IsNullOrEmpty(_attributeName))
                    return _attributeName;
	            else
	                return _name;

            }
            set
            {
                if (value == _name)
                    return;

                // Assigning goes through Name, so a "prefix:name" value is split the same way as
                // in LocalName.
                Name = value;
                NotifyPropertyChanged(() => OutputName);
            }

        }

        public string Name
        {
            get {
                // The full name is "prefix:local" when a prefix exists, otherwise just the local
                // name.
                string ns = string.IsNullOrEmpty(_xmlns)? "": _xmlns + ":";                
                
                return ns + _name; }           
            set {
                LocalName = value;
}
        }

        protected string _attributeName;
        /// <summary>
        /// Name to be used when outputting representations.
        /// This value is optional and the actual name is 
        /// used for name on aoutput.
        /// </summary>
        public string AttributeName
        {
            get {  return _attributeName; }
            set {
                if(value == _attributeName)
                    return;
                _attributeName = value;
                NotifyPropertyChanged(()=> AttributeName);
            }
        }


        protected object _value;


        /// <summary>
        /// Typed value of object loaded into the 
        /// value property. Returns simple types 
        /// such as string, int etc. depending on the type
        /// of the underlying assigned Value.
        /// Use ValueAsString forr the string representation
        /// of the Value.
        /// 
        /// Use Value property and assign value to it similar
        /// as you would on a pure object and it's 
        /// actual type.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "value")]
        public virtual object Value
        {
            get
            {
	// Enum-ness is taken from either the stored value or the recorded source type. Either one
	// makes the getter convert to Int32, a name stored as text (at the nest limit) included.
	bool isEnum = ValueType == null? false:ValueType.IsEnumBased();
	bool isSourceEnum = _sourceDataType == null? false : _sourceDataType.IsEnumBased();

                // A node with children reports a null Value, and the bag is read through Children
                // instead.
                if ( HasChildren  )
	                return null;
	            else
	                if (_value != null)
	                {
		                if( ! (isEnum || isSourceEnum) )
			                return  _value;
		                else
			                return  Convert.ToInt32(_value is string ? Enum.Parse(_sourceDataType, (string)_value) : _value);

	                }
	                else
		                return null;

            }
            set
            {
                // This is a reference comparison on object. Two separately boxed equal numbers
                // count as different, and the notifications still fire.
                if (value == _value)
                    return;

                // A value the validator rejects is dropped silently and the old value stays.
                if (!IsValidObjectValue(value))
                    return;

                _value = value;
                NotifyPropertyChanged(() => Value);
                // Every derived view depends on _value, so each one is notified.
                NotifyPropertyChanged(()=> ValueType);
                NotifyPropertyChanged(() => ValueTypeName);
                NotifyPropertyChanged(() => ValueAsArray);
                NotifyPropertyChanged(() => ValueAsString);
                NotifyPropertyChanged(() => ValueAsPropertyBag);
                NotifyPropertyChanged(()=> IsArray);
                NotifyPropertyChanged(()=> IsBoolean);
            }
        }

        private bool IsValidObjectValue(object value)
        {
            if (this._validator == null)
                return true;

            return _validator.IsValidValue(this, value);
        }

        public Array ValueAsArray
        {
            get { return _value as Array; }
            set {

                Value = value;
            }
        }

        public bool IsArray
        {
            get
            {
                if (this._value == null)
                    return false;

                return this._value.GetType().IsArray;
            }
        }

         public PropertyBag ValueAsPropertyBag
        {
            get { return _value as PropertyBag; }
            set {
                if (value == null || value == _value)
                    return;

                // Unlike Value, this setter bypasses the validator and ignores null.
                _value = value;
                NotifyPropertyChanged(() => ValueAsPropertyBag);
                NotifyPropertyChanged(() => ValueType);
                NotifyPropertyChanged(() => ValueTypeName);
            }
        }

        public Type ValueType
        {
            get
            {

                if( _value != null)
                    return _value.GetType();

                return null;
            }
        }


        protected Type _sourceDataType;


        /// <summary>
        /// Used to store type & Name of original field 
        /// from source if available
        /// </summary>
        public Type SourceDataType
        {
            get { return _sourceDataType; }
            set {
                if (value == _sourceDataType)
                    return;

                _sourceDataType = value;
                NotifyPropertyChanged(()=> SourceDataType);
                NotifyPropertyChanged(() => SourceDataTypeName); 
            }
        }


        public string SourceDataTypeName
        {
            get {

                if (_sourceDataType == null)
                    return null;

                return _sourceDataType.TypeName(); 
            }
                set {
                    if (string.IsNullOrEmpty(value))
                        return;

                    Type type;
                    try {
                        // The type name is resolved case-insensitively. A name that cannot be
                        // resolved leaves the previous type unchanged.
                        type = Type.GetType(value, true, true);
                    }
                    catch (Exception ) {
                        return;
                    }

                    _sourceDataType = type;
                    NotifyPropertyChanged(() => SourceDataTypeName);
                }
        }



        /// <summary>
        /// Name of Type used for the value property.
        /// Returns a string name of 
        /// the underlying value data type.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "dataTypeName")]
        public string ValueTypeName
        {
            get
            {
                Type type = this.ValueType;

                if (type == null)
                    return null;
                try {

                    // Bags report their short name. All other types go through the TypeName()
                    // extension.
                    return type == typeof(PropertyBag) ? type.Name : type.TypeName();
                }
                catch (Exception) {
                    return "#couldn't get type name";
                }
            }
            // The setter is empty so serialization can write the member without altering the type,
            // which always derives from the value.
            set
            {
            }
        }

        /// <summary>
        /// Returns the type code of the value (not the type name) 
        /// </summary>
        public virtual TypeCode ValueTypeCode
        {
            get { 
		
		// An empty node reports TypeCode.Object.
		if(_value != null)
			return Type.GetTypeCode(_value.GetType()); 
		
		return TypeCode.Object;
	    }
        }


        protected bool _isReadOnly;
        /// <summary>
        /// Allows you to prevent editing of a value
        /// </summary>
        public bool IsReadOnly
        {
            get 
	        {
		        // A node is read-only if it or any ancestor is flagged. Clearing the local flag
		        // cannot override a read-only parent.
		        if( !_isReadOnly && _parent != null)
			        return _parent.IsReadOnly;
		
		        return _isReadOnly; 
	        }
            set
            {
                if (value == this._isReadOnly)
                    return;

                _isReadOnly = value;
                NotifyPropertyChanged(() => IsReadOnly);
            }
        }


        #endregion

      #region convenience value repersenations



        private void NotifyValueChanged()
        {
            base.NotifyPropertyChanged(null);
        }

        /// <summary>
        /// String version of the value property
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 9, Name = "valueAsString")]
        public virtual string ValueAsString
        {
            get
            {
                // not a simple value raw string should be returned
                if ( _value == null || IsNumber() || _value is PropertyBag ||
                        _value is DateTime || _value is DateTime?)
                    return null;

                            

                try
                {
                    // For enum source types, the name is looked up from the stored value. A lookup
                    // failure gives null through the catch.
                    bool isEnum =  _sourceDataType == null? false : _sourceDataType.IsEnumBased();

                    // currently do this for 'any' enums
                    if( isEnum)
                        return Enum.GetName(_sourceDataType, _value );

                    return _value.ToString();
                }
                catch (Exception) {
                    return null;
                }                
            }
            set
            {
                // The value is only settable through this property while the node is empty. Any
                // existing value or bag blocks it.
                if (this._value is PropertyBag || _value != null)
                    return;

                this.Value = value;
                NotifyValueChanged();
            }        
        }

        /// <summary>
        /// Raw string value of the Value property 
        /// Not intended for bindings just a method for 
        /// working with without having to cast - same effect as 
        /// ToString().
        /// </summary>
        public virtual string StringValue
        {
            get
            {
                // Null gives an empty string rather than null, so callers can concatenate without
                // checks.
                if (_value == null)
                    return "";

                try
                {
                    string val = _value.ToString();
                    return val;
                }
                catch (Exception){
                    return "";
                }
            }        
        }


        [DataMember(EmitDefaultValue = false, Order = 20, Name = "valueAsDateTime")]
        public virtual DateTime? ValueAsDateTime
        {
            get
            {
                // Only actual DateTime values are converted. A date held as text gives null.
                if ( _value == null || !(_value is DateTime || _value is DateTime? ) )
                    return null;

                try
                {
                    // The date round-trips through ToString and TryParse under the current
                    // culture.
                    DateTime date;
                    string valStr = this.StringValue;
                    if (!DateTime.TryParse(valStr, out date))
                        return null;

                    return date;
                }
                catch (Exception) {
                    return null;
                }
            }
            set
            {
                if (this._value is PropertyBag)
                    return;

                this.Value = value;
                NotifyValueChanged();
            }
        }

        public virtual int? ValueAsInt
        {
            get
            {
                if (_value == null)
                    return null;

                int iVal;
                // Parsed from the text form, so "42" and 42 both give 42, while "4.2" or a bag
                // gives null.
                if (!int.TryParse( _value.ToString(), out iVal))
                    return null;
                return iVal;                
            }
            set
            {                

                if (this._value is PropertyBag)
                    return;

                // Setting null or an unparsable number clears the value instead of keeping the
                // previous one.
                if (value.HasValue)
                {
                    int iVal;
                    if (!int.TryParse(value.ToString(), out iVal))
                        this.Value = null;  // reset value otherwise it's the old number that sticks
                    else
                        this.Value = iVal;
                }
                else
                    this.Value = null;


                NotifyValueChanged();
            }
        }

        public virtual double? ValueAsDouble
        {
            get
            {
                if (_value == null)
                    return null;

                double val = 0.0;

                // Parsing uses the current culture, so "1,5" may give 1.5 or fail, depending on
                // that culture.
                if (double.TryParse(_value.ToString(), out val))
                    return val;

                return null;
            }
            set
            {

                if (this._value is PropertyBag)
                    return;

                if (value.HasValue)
                {
                    double val;
                    if (!double.TryParse(value.ToString(), out val))
                        this.Value = null;  // reset value otherwise it's the old number that sticks
                    else
                        this.Value = val;
                }
                else
                    this.Value = null;

                NotifyValueChanged();
            }
        }


        public virtual bool? ValueAsBoolean
        {
            get
            {
                if (_value == null)
                    return null;

                bool val = false;

                // Only text that bool.TryParse accepts ("True"/"false" in any case) converts. "1"
                // gives null.
                if (!bool.TryParse(_value.ToString(), out val))
                    return null;

                return val;
            }
            set
            {
                if (this._value is PropertyBag)
                    return;

                if (value.HasValue)
                {
                    bool val;
                    if (!bool.TryParse(value.ToString(), out val))
                        this.Value = null;  // reset value otherwise it's the old number that sticks
                    else
                        this.Value = val;
                }
                else
                    this.Value = null;


                NotifyValueChanged();
            }
        }



        public virtual string ValueXmlString
        {
            get
            {
                string strValue = this.StringValue;
                // Values are escaped for element content. Empty values give an empty string, which
                // makes the element self-closing.
                if(!string.IsNullOrEmpty(strValue) )
                    return XmlString(strValue,true);

                return "";                       
            }
        }
        #endregion

        #region value tests

        public bool IsBoolean
        {
            get
            {
                if (this._value == null)
                    return false;

                return ( _value is bool || 
                            _value is bool? );
            }
        }

        /// <summary>
        /// Checks the text form, not the type. Only digits, whitespace and the first character of
        /// the culture's decimal separator are allowed.
        /// </summary>
        public bool IsNumber()
        {
            
            if (_value == null)
                return false;

            string str = _value.ToString();
            if (str.Length == 0 )
                return false;
            
            str = str.Trim();

            // make sure we don't have chars in this string
            CultureInfo ci = CultureInfo.CurrentCulture;
            char decimalChar = ci.NumberFormat.NumberDecimalSeparator[0];

            // A sign, a group separator or an exponent makes this false. For example, "-5" and
            // "1,000" (en-US) fail, while "1.2.3" passes.
            foreach (char chr in str.ToCharArray()) {
                if( ! (char.IsWhiteSpace(chr) ||
                        chr == decimalChar ||
                         char.IsDigit(chr)) )                    
                    return false;
            }

            return true;

        }
        #endregion

        #region methods
        /// <summary>
        /// Stores the full name, prefix included, as the value.
        /// </summary>
        public void SetValueEqual2Name()
        {
            this.Value = this.Name;
        }
        #endregion

        #region Xml Specific Operations
        protected bool _isXmlAttribute;
        /// <summary>
        /// Determines whether a property is rendered as an attribute
        /// on export to Xml. Only applies to properties without children.
        /// </summary>
        public bool IsXmlAttribute
        {
            // Only leaf nodes can be attributes. A node with children is always written as an
            // element, whatever the flag says.
            get { return _isXmlAttribute && Children == null; }
            set { _isXmlAttribute = value; }
        }
        #endregion

        #region output and string representations
        public override string ToString()
        {
            string strValue = "";
            if(!string.IsNullOrEmpty(OutputName))
                strValue =  OutputName + "=" ;

            // Bags add nothing to the text, so a branch shows as "name=".
            var strObj = _value == null || _value is PropertyBag ?
                            "" : _value.ToString();

            if( !string.IsNullOrEmpty(strObj))
                strValue += _value?.ToString();

            return strValue;
        }
        #endregion

        #region object tree properties
        /// <summary>
        /// Child properties when the value 
        /// is a property bag
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1, Name = "children")]
        public PropertyBag Children
        {
            get
            {
                // Children is simply the value seen as a bag, so setting a non-bag value removes
                // the children.
                return _value as PropertyBag;
            }
            set {
                if (value == null || value == this._value)
                    return;

                _value = value;
                NotifyValueChanged();
            }
        }

        public bool HasChildren
        {
            get { return Children != null; }
        }


    public bool IsSimpleValue
        {
            get { return Children == null; }
        }

        protected ObjProperty _parent;
        public ObjProperty Parent
        {
            get { return _parent; }
            set
            {
                if (value == _parent)
                    return;

                _parent = value;
                NotifyPropertyChanged(() => Parent);
                NotifyPropertyChanged(() => Path);            
            }
        }
   

        public string Path
        {
            get
            {
		        // Unnamed nodes show as "•". A root gives "\name", and a child gives for example
		        // "\root\child".
		        string nameStr = string.IsNullOrEmpty(_name)? _noNameSymbole : _name;

		        if (_parent == null) {
			        return @"\"  + nameStr;
		        }
		        else
			        return _parent.Path + @"\" + nameStr;
            }
        }
            
        public ObjProperty FindItem(ObjProperty item)
        {
            // Matching is by reference. The direct children are checked first, then each subtree
            // depth-first.
            if (item == this)
                return this;

            if (item == null || Children == null )
                return null;
            
            ObjProperty node = Children.FirstOrDefault( (ObjProperty i) => i==item );

            if (node != null)
                return node;

            foreach (ObjProperty subItem in Children)
            {
                node = subItem.FindItem(item);
                if (node != null)
                    return node;
            }

            return null;
        }

        public List<PropertyBag> PropertyBagNamedList(string propertyBagName, bool recurse)
        {

            List<PropertyBag> list = new List<PropertyBag>();
            PropertyBag itemChildren = Children;

            // The node's own bag is added before those of its descendants, so the results are in
            // pre-order.
            if (_name == propertyBagName &&
                Children != null)
                list.Add(Children);

            // The non-short-circuit & still evaluates both operands. The result is the same as &&
            // here.
            if (itemChildren != null & recurse)
            {
                foreach (ObjProperty nod in itemChildren)
                {
                    list.AddRange(nod.PropertyBagNamedList(propertyBagName, recurse));
                }
            }

            return list;
        }


        /// <summary>
        /// Search a bag tree for name or valuue filter strings. Check for leafs only
        /// or Name across all sub-items. Name and value both must match if specified
        /// </summary>
        /// <param name="filterName">Name to filter by - required for non-leafe tests</param>
        /// <param name="filterValue">Value to filter by </param>
        /// <returns>List of ObjPropertys that match criteria</returns>
        public List<ObjProperty> SearchList(string filterName, string filterValue)
        {

            List<ObjProperty> list = new List<ObjProperty>();
            PropertyBag itemChildren = Children;

            // Comparisons are case-insensitive substring tests on lower-cased text.
            string value = _value == null || HasChildren?
                     "" : _value.ToString();

            string filterNameLc = string.IsNullOrEmpty(filterName) ?
                               "" : filterName.ToLower();

            string filterValueLc = string.IsNullOrEmpty(filterValue) ?
                                  "" : filterValue.ToLower();


            string nameLc = string.IsNullOrEmpty(_name) ?
                                    "" : _name.ToLower();

            string valueLc = Children == null ?
                                    value.ToLower()  : "";

            bool isValueFilter = !string.IsNullOrEmpty(filterValueLc);
            bool isLeafNameFilter = !string.IsNullOrEmpty(filterNameLc);

            // A value filter only applies to leaves. A branch is never matched by value.
            bool isLeaf = Children == null && isValueFilter;
            bool isNameFilter = !string.IsNullOrEmpty(nameLc) && isLeafNameFilter;

            bool isLeafNameValueMatch = isLeaf && isNameFilter;

            // need to add leaf and enum and what matches
            if(isLeafNameValueMatch)
            { 
                // With both filters given, a named leaf must contain both strings. An unnamed leaf
                // falls to the value-only test below.
                if (nameLc.Contains(filterNameLc) &&
                    isValueFilter && valueLc.Contains(filterValueLc))
                {
                    list.Add(this);
                }
            }
            else if (isLeaf) 
            {
                if(valueLc.Contains(filterValueLc))
                    list.Add(this);

            }
            else if (isNameFilter && 
                    !isValueFilter && nameLc.Contains(filterNameLc))
            {
                list.Add(this);
            }


            // Descendants are always searched, even below a matching node, so both a node and its
            // children can appear.
            if (itemChildren != null)
            {
                foreach (ObjProperty nod in itemChildren)
                {
                    list.AddRange(nod.SearchList(filterName,filterValue));
                }
            }


            return list;
        }
        #endregion

        #region static object to PropertyBag conversion
        /// <summary>
        /// Reads the value of a property of an object.
        /// Private getters are used if AccessPrivateMembers is set.
        /// </summary>
        /// <param name="obj">the source object</param>
        /// <param name="property">the property to read</param>
        /// <returns>the property value or an error message</returns>
        internal static object GetPropertyValue(object obj, PropertyInfo property)
        {
            if (property == null || obj == null)
                return null;
            try
            {
                MethodInfo info;
                // Non-public getters are only used while AccessPrivateMembers is on.
                if( AccessPrivateMembers )
                    info = property.GetGetMethod(true);
                else
                    info = property.GetGetMethod(false);

                return info.Invoke(obj, null);
             }
            catch (Exception ex)
            {
                // A failing getter becomes an error text value, so one bad property does not stop
                // the whole conversion.
                return "could not get value: " + ex.Message;
            }
        }

        /// <summary>
        /// Converts an object into a PropertyBag of name values
        /// 
        /// The value if not a system type or an IEnumerable
        /// will be converted into a PropertyBag of name value
        /// enumerations for all public properties of the object
        /// and all private properties if that option is specified.
        /// </summary>
        /// <param name="obj">the source object to convert to a property bag</param>
        /// <param name="name">the property bag name</param>
        /// <param name="parent">the parent property if this is a child node</param>
        /// <param name="nestLevel">the current nest level</param>
        /// <returns>a PropertyBag</returns>
        public static PropertyBag Object2PropertyBag(object obj, string name, 
                                                      ObjProperty parent, int nestLevel )
        {
            PropertyBag bag = new PropertyBag(name );

            if (obj == null)
                return bag;

            bool propIsReadOnly = parent != null && parent.IsReadOnly;
                        

            // Every element of an enumerable gets the bag's own name and the same nestLevel. Only
            // object properties go one level deeper.
            IEnumerable enumObj = obj is string ? null : obj as IEnumerable;
            if (enumObj != null) {
                
                foreach (object subObj in enumObj) {
                    // Elements whose exact type is excluded are left out entirely rather than
                    // flattened.
                    if (_exludedTypes.Any(i => i == subObj?.GetType().FullName))
                        continue;

                    bag.Add(name, null,subObj, true,
                            parent, false, nestLevel, subObj?.GetType(), propIsReadOnly );
                }

                return bag;                
            }

            IEnumerable<PropertyInfo> props;           
            try
            {
                // If properties cannot be listed, the object appears as an empty bag.
                props = obj.GetType().GetPropertiesForTypeHierarchy(AccessPrivateMembers);
            }
            catch (Exception ) {
                return bag;
            }             
  
            if(props != null)
                props = props.Where(p=> p.GetCustomAttribute<PropertyBagIgnoreAttribute>() == null);
            foreach (PropertyInfo prop in props) {
                if (_exludedTypes.Any(i => i == prop.PropertyType.FullName))
                    continue;
                
                // ignore indexed properties
                ParameterInfo[] indexers = prop.GetIndexParameters();
                // Indexers need arguments, so they cannot be read without them.
                if (indexers != null && indexers.Length > 0)
                    continue;

                object val = null;
                try {
                    // figure out if this property is ReadOnly
                    propIsReadOnly = !prop.CanWrite;
                    val = GetPropertyValue(obj, prop);
                }
                catch (Exception ex) {
                    val = "could not get value: " + ex.Message;
                }

                // A property that returns the object itself is skipped, which stops trivial
                // self-references. This is a reference comparison.
                if (val != obj)
                {
		            bag.Add(prop.Name,GetPropertyAttributeName(prop),val, true, parent, false, nestLevel+1, prop.PropertyType , propIsReadOnly);
                }
            }

            return bag;
        }

        /// <summary>
        /// Returns a name to associate with object properties for 
        /// rendering - if a PropertyNamesAttriute isn't specified
        /// null is returned otherwise Name is returned.
        /// This allows overridinging rendered names.
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        internal static string GetPropertyAttributeName(PropertyInfo prop)
        {
            if (prop == null) return null;

            var attrs = prop.GetCustomAttributes<PropertyNamesAttribute>();
            // Only the first PropertyNames attribute counts.
            if (attrs != null && attrs.Count() > 0)
                return attrs.First().Name;

            return null;
        }


        #endregion

        #region XML output helpers

        /// <summary>
        /// Retrieves the child properties
        /// that have been flagged
        /// as XmlAttribute. XmlAttribute Value should be 
        /// single value attribute like a string or number.
        /// </summary>
        public List<ObjProperty> XmlAttributes
        {
            get {
                if (Children == null)
                    return null;

                return (from i in Children
                        where i.IsXmlAttribute
                        select i).ToList(); 

            }
        }
        
        /// <summary>
        /// Converts a property into an XML string.
        /// </summary>
        /// <param name="indent">Indent the output - nest level must also be set</param>
        /// <param name="nestLevel">Nest level - used for nested property bags</param>
        /// <param name="ommitNamspace">suppress root namespace output if desired</param>
        /// <returns>XML string</returns>
        public string ToXmlstring(bool indent = false, int nestLevel = 0, bool ommitNamspace = false)
        {
            List<ObjProperty> attrs = XmlAttributes;

            string xml = "";

            string root = indent ? "\n" : "";

            // insert Pad
            string pad = indent && nestLevel>0 ?  new string(' ', (nestLevel * 2)) : "";

            // handle of namespaces
            string name = ommitNamspace ?  LocalName : XmlName;

            // The "_docAttributes_" node is skipped entirely.
            if (_name == "_docAttributes_")
            {
                // document attribute nodes are not rendered
                return xml;
            }

            // build an opening detail tag
            xml = xml + root + pad + "<" + name;

            if (attrs != null)
            {
                foreach (ObjProperty prop in attrs)
                {
                    string n = string.IsNullOrEmpty(prop.Name) ? "attribute" : prop.Name;
                    // Unnamed attributes are written as "attribute". Names are encoded with
                    // XmlConvert.EncodeName.
                    xml = xml + " " + XmlString(n,false) + "=\"" + prop.ValueXmlString.Trim() + "\"";
                }

                // all attribs will be filled so close this tag and return
                if (HasChildren  && attrs.Count >= Children.Count)
                {
                    xml += "/>";
                    return xml;
                }
            }


            if (Children == null)
            {
                // emplty element with all attribs already written
                // close tag and go on if no element content
                string val = ValueXmlString.Trim();
                if (string.IsNullOrEmpty(val))
                    xml += "/>";
                else
                    //  we need to add a value string
                    xml = xml + ">" + val + "</" + name + ">";
            }
            else
            {
                xml = xml + ">" + Children.ToXmlstring(indent, nestLevel + 1, ommitNamspace);

                xml = xml + root + pad + "</" + name + ">";
            }

            return xml;
        }


        /// <summary>
        /// Retrieves an XML encoded Node name. 
        /// Empty names are replaced by a default node name.
        /// </summary>
        public string XmlName
        {
            get {

                string name = this.Name;
                if( string.IsNullOrEmpty(name))
                    name = ObjProperty._defaultPropertyNodeName;

                return XmlString(name,false); 
            }
        }

        /// <summary>
        /// Ensures that a string is XML encoded
        /// for either attribute or CDATA  typed elecements
        /// </summary>
        /// <param name="str">string to encode</param>
        /// <param name="isObjectValue">determines encoding for CDATA object values vs. attribute names</param>
        /// <returns>Encoded string</returns>
        public static string XmlString(string str, bool isObjectValue = false)
        {
            string encStr = "";

            if (string.IsNullOrEmpty(str))
                return "";

            encStr = str;

            if (!isObjectValue)
                encStr = XmlConvert.EncodeName(str);
            else
            {
                // all values have to be encoded for <,>, & and quotes, quoted ones too
                encStr = SecurityElement.Escape(str);
            }

            return encStr;
        }
        #endregion

        #region static configuration config and methods

        /// <summary>
        /// MAximum nesting level for property names - how
        /// many levels or sub objects are expanded before the object
        /// value is turned into a flat string. Whole number between 1 and 32
        /// </summary>
        public static int MaxNestLevel
        {
            get { return _max_nest_level; }
            set {
                // Values outside 1..32 are ignored silently, and the previous limit stays. The
                // limit is static and shared by all trees.
                if (value == _max_nest_level ||
                    value <= 0 || value > _max_max_nest_level)
                    return;

                _max_nest_level = value; 
            }
        }
            
        /// <summary>
        /// Causes all class child objects to be accessed for private members
        /// By default this is off and only visible public properties are shredded.
        /// </summary>
        public static bool AccessPrivateMembers
        {
            get { return _accessPrivateMembers; }
            set
            {
                if (value == ObjProperty._accessPrivateMembers)
                    return;

                _accessPrivateMembers = value;                
            }
        }

        public static bool UsePropertyNamesForOutput
        {
            get { return _usePropertyNamesForOutput; }
            set
            {
                if (value == ObjProperty._usePropertyNamesForOutput)
                    return;

                _usePropertyNamesForOutput = value;
            }
        }
      

        public static bool RemoveExcludeSystemAssembly(Type type)
        {
            if (type == null)
                return false;

            System.Reflection.Assembly asm = type.GetAssemblyForType();

            return ObjProperty.RemoveExcludeSystemAssembly(asm.FullName);
        }

        public static bool RemoveExcludeSystemAssembly(string asmFullName)
        {
            if (string.IsNullOrEmpty(asmFullName))
                return false;

            return ObjProperty._exludedAssemblies.Remove(asmFullName);
            
        }


        public static bool ExcludeSystemAssembly(Type type)
        {
            if(type == null)
                return false;

            System.Reflection.Assembly asm = type.GetAssemblyForType();

            return ExcludeSystemAssembly(asm.FullName);
        }
        /// <summary>
        ///  Adds an provide FullName of assembly to 
        ///  the exluded assembly list that will be 
        ///  excluded from further shredding. This is
        ///  limited to full reflected assembly names.
        /// </summary>
        /// <param name="asmFullName"></param>
        /// <returns></returns>
        public static bool ExcludeSystemAssembly(string asmFullName)
        {
            if (string.IsNullOrEmpty(asmFullName))
                return false;
            
            // Returns false for a duplicate, so the list holds each name once. Matching is exact
            // and case-sensitive.
            if (ObjProperty._exludedAssemblies.Any(i => i == asmFullName))
                return false;

            ObjProperty._exludedAssemblies.Add(asmFullName);
            return true;
        }




        /// <summary>
        /// Allows a system assembly to be force included 
        /// in the reflected properties
        /// </summary>
        /// <param name="assemblyFullName">The full name of the asembly to include.  
        /// </param>
        /// <returns>false if the assembly is already in the list to include</returns>
        public static bool ForceIncludeSystemAssembly(string assemblyFullName)
        {
            if (string.IsNullOrWhiteSpace(assemblyFullName))
                return false;

            // Returns false when the name is already present.
            if (ObjProperty._forceIncludeSystemAssemblies.Find(i => i == assemblyFullName) != null)
                return false;

            ObjProperty._forceIncludeSystemAssemblies.Add(assemblyFullName);

            return true;
        }

        /// <summary>
        /// Allows forcefully including the assembly
        /// of a system type.  This is useful
        /// if you know of known system types that
        /// you want to use
        /// </summary>
        /// <param name="type">The type whose assembly to include in expansions</param>
        /// <returns></returns>
        public static bool ForceIncludeSystemAssembly(Type type)
        {
            if (type == null)
                return false;

            return ObjProperty.ForceIncludeSystemAssembly(type.GetAssemblyForType().FullName);
        }

        /// <summary>
        /// Keeps this type from being expanded
        /// into a complex object type by name Ex. System.Data.DataSet.
        /// 
        /// Don't abuse this option since it might be faster to
        /// directly access values for known Types this way
        /// rather than having to render a string representation.
        /// </summary>            
        public static bool ExcludeSystemType(Type type)
        {
            if(type == null)
                return false;
            
            return ExcludeSystemType(type.FullName);
        }
        
        /// <summary>
        /// Excludes a type based on its type name
        /// Ex. System.Data.DataSet
        /// </summary>
        /// <param name="typeName">a Fully qualified name of the type to exclude</param>
        public static bool ExcludeSystemType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
                return false;

            // Exact, case-sensitive full-name match, the same test IsSystemType and the converters
            // use.
            if (_exludedTypes.Any(i => i == typeName))
                return false;

            _exludedTypes.Add(typeName);

            return true;
        }




        /// <summary>
        /// Allows a system type to be forcefully included 
        /// Typically this is used for a known type that you 
        /// want to display
        /// </summary>
        /// <param name="typeFullName">The full name of the type</param>
        public static bool ForceIncludeSystemType(string typeFullName)
        {
            if (string.IsNullOrWhiteSpace(typeFullName))
                return false;

            // Duplicates are not added, so Remove below clears a name with a single call.
            if (_forceIncludeSystemTypes.Find(i => i == typeFullName) != null)
                return false;

            _forceIncludeSystemTypes.Add(typeFullName);

            return true;
        }

        /// <summary>
        /// Allows a system type to be forcefully included 
        /// Typically this is used for a known type that you 
        /// want to display
        /// </summary>
        /// <param name="type">The type to include</param>
        public static bool ForceIncludeSystemType(Type type)
        {
            if (type == null)
                return false;

            return ObjProperty.ForceIncludeSystemType(type.FullName);
        }

        public static bool RemoveForceIncludeSystemType(Type type)
        {
            if (type == null)
                return false;

            return RemoveForceIncludeSystemType(type.FullName);
        }

        public static bool RemoveForceIncludeSystemType(string typeFullName)
        {
            if (string.IsNullOrEmpty(typeFullName))
                return false;

            return _forceIncludeSystemTypes.Remove(typeFullName);
        }


        #endregion

        #region debug dump

        /// <summary>
        /// Simple output helper for code that dumps
        /// properties to console output
        /// </summary>
        /// <param name="writer">stream writer for output</param>
        /// <param name="nestLevel">nest level represent child nest level</param> 
        public virtual void Dump(StreamWriter writer, int nestLevel = 0)
        {
            if (writer == null)
                return;

            // PadLeft always yields at least one space. For example, level 0 gives " " and level 2
            // gives 4 spaces.
            string pad = " ".PadLeft(nestLevel * 2, ' ');
            writer.WriteLine(pad + " node.name: " + this.Name);
            writer.WriteLine(pad + " node.type: " + this.ValueTypeName);
            writer.WriteLine(pad + " node.value: " + (this.HasChildren ? "" : this.StringValue));

            if (Children != null)
                Children.Dump(writer, nestLevel + 1);
        }
        #endregion

        #region ADO.NET Methods

        /// <summary>
        /// Reads the current record from a database reader into 
        /// a PropertyBag object. 
        /// </summary>
        /// <param name="reader">An open database reader positioned on a valid non-empty record</param>
        /// <param name="name">The bag name for the returned property bag</param>
        /// <param name="parent">The parent property of the field items, null for root bags</param>
        /// <returns>Name value pairs of the record fields</returns>
        public static PropertyBag DataReaderCurrentRecord2PropertyBag(DbDataReader reader, string name, ObjProperty parent)
        {
            PropertyBag bag = new PropertyBag(name);
            // An empty, closed or missing reader gives an empty bag. The reader must already be on
            // a record.
            if (reader == null || reader.IsClosed || !reader.HasRows)
                return bag;

            int fieldCount = 0;

            // walk the columns
            try
            {
                fieldCount = reader.FieldCount;
                for (int i = 0; i < fieldCount; i++)
                {
                    string fieldName = reader.GetName(i);
                    string val;
                    // Field values are stored as text, or null for DBNull. SourceDataType keeps
                    // the column's real type.
                    if (reader.IsDBNull(i))
                        val = null;
                    else
                        val = reader.GetValue(i).ToString();

                    Type type = reader.GetFieldType(i);

                    // nestLevel 0 and transformObject false keep each field a flat leaf.
                    bag.Add(new ObjProperty(fieldName, val, false, parent, false, 0) { SourceDataType = type });
                }
            }
            catch (Exception ) {
            }
            return bag;
        }

        /// <summary>
        /// Serializes an open DataReader into a PropertyBag tree.
        /// Creates a property for each row and a root bag for the entire
        /// reader recordset. Assumes that current record is 
        /// not Read()
        /// </summary>
        /// <param name="dbReader"></param>
        /// <param name="rootBagName"></param>
        /// <param name="rowObjectName"></param>
        /// <param name="recordBagName"></param>
        public static PropertyBag DataReader2PropertyBag(DbDataReader dbReader, 
                                    string rootBagName = _defaultDatareaderBagName,
                                    string rowObjectName = _defaultDataRowItemName,
                                    string recordBagName = _defaultDataRecordBagName)
        {
            PropertyBag bag = new PropertyBag(rootBagName);

            if (dbReader == null || dbReader.IsClosed ||
                dbReader.FieldCount < 1)
                return bag;

            // This consumes the reader to its end, so it cannot be enumerated again afterwards.
            while (dbReader.Read())
            {
                // The placeholder bag is replaced at once by the record bag, whose fields take
                // this row node as parent.
                ObjProperty child = new ObjProperty(rowObjectName, null, false) { Children = new PropertyBag() };

                child.Children = DataReaderCurrentRecord2PropertyBag(dbReader, recordBagName, child);
                bag.Add(child);
            }
            return bag;
        }

        /// <summary>
        /// Creates a property bag hierachy of a DataTable recordset
        /// </summary>
        /// <param name="dbTable">An ADO.NET recordset in the form of a DataTable</param>
        /// <param name="tableBagName">Root name for the table object</param>
        /// <param name="rowItemName">rowItemNames for each subsequent row</param>
        public static PropertyBag DataTable2PropertyBag(DataTable dbTable,
                                                        string tableBagName = _defaultBagDataTableName,
                                                        string rowItemName = _defaultDataRowItemName)
        {
            PropertyBag bag = new PropertyBag(tableBagName);

            // A table with no columns gives an empty bag even if it has rows.
            if (dbTable == null || dbTable.Columns?.Count <= 0)
                return bag;

            foreach (DataRow row in dbTable.Rows)
            {
                ObjProperty rowProp = new ObjProperty(rowItemName, null, false) { Children = new PropertyBag() };

                foreach (DataColumn column in dbTable.Columns)
                {
                    string name = column.ColumnName;
                    // DBNull.ToString() is an empty string, so null cells become "" here, unlike
                    // the reader path.
                    string value = row[column].ToString();

                    // just serialize these as strings
                    ObjProperty childProp = new ObjProperty(name, value, false, rowProp, false, 0);

                    rowProp.Children.Add(childProp);
                }
                bag.Add(rowProp);
            }

            return bag;
        }
        #endregion
    }
}
