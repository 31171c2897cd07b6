/*
 * Holds the fields of a symbol address definition in a dictionary and rebuilds the definition text
 * from them. The string constructor splits an existing definition through SymbolChecker. SetField
 * normalises and stores one field at a time, and ToString joins the fields again through
 * Symbols.CreateAddressDefinitionString.
 */
using System;
using System.Collections.Generic;
using ElveRo.PG5.SymbolDB;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
    /// <summary>
    /// Structure to help manipulate address expressions
    /// </summary>
    public class AddressExpression 
    {

        private Dictionary<SymbolAddressField, string> _fields
            ;

        /// <summary>
        /// field enumeration
        /// </summary>
        public enum SymFields
        {
            Address,
            Expression,
            ArraySize,
            InitValue
        }

        public AddressExpression()
        {
            _fields = new Dictionary<SymbolAddressField, string>();
        }

        public AddressExpression(string definition)
        {
            _fields = SymbolChecker.SplitAddressDefinitionString(definition);
        }

        /// <summary>
        /// Sets value of a field and ensures exclusivity between address and expression
        /// </summary>
        public bool SetField(SymFields field, string value)
        {
            // SymFields is converted by its numeric value, so each member must have the same
            // underlying value as the SymbolAddressField member it stands for.
            SymbolAddressField fieldEnum = (SymbolAddressField)field;

            switch (fieldEnum)
            {
                case SymbolAddressField.Address:
                    int address;
                    // An address that does not parse as an int is rejected with no field changed.
                    // When it does parse, the original string is stored, not the parsed number.
                    if (int.TryParse(value, out address) == false)
                        return false;// not a valid integer

                    // Address and expression exclude each other: setting one removes the other.
                    if (_fields.ContainsKey(SymbolAddressField.SymbolExpression))
                        _fields.Remove(SymbolAddressField.SymbolExpression);
                    break;
                case SymbolAddressField.SymbolExpression:

                    if (_fields.ContainsKey(SymbolAddressField.Address))
                        _fields.Remove(SymbolAddressField.Address);
                    break; 
                case SymbolAddressField.ArrayCount:
                    // Surrounding brackets are dropped, so "[10]" is stored as "10". Text that
                    // lacks either bracket is kept as it is.
                    if (value.StartsWith("[") && value.EndsWith("]"))
                        value = value.Substring(1, value.Length - 2); 
                    break;

                case SymbolAddressField.InitValue:
                    // A leading ":=" is dropped, so ":=5" is stored as "5".
                    if (value.StartsWith(":="))
                        value = value.Substring(2);    
                    break; 
                default:
                    break;
            }

            // Adds or overwrites, so setting a field twice keeps only the last value.
            if (_fields.ContainsKey(fieldEnum))
                _fields[fieldEnum] = value;
            else
                _fields.Add(fieldEnum, value);

            return true;
        }


        public override string ToString()
        {
            return Symbols.CreateAddressDefinitionString(_fields);
        }

    }
}
