namespace dorsato.ToolBox
{
    /// <summary>
    /// Property Value Validator base interface.
    /// </summary>
    public interface IPropertyValueValidator
    {      
        /// <summary>
        /// Returns true when value is acceptable for the property sender.
        /// </summary>
        bool IsValidValue(ObjProperty sender, object value);      
    }
}
