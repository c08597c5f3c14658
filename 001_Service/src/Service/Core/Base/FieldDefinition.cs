/*
 * Describes one field or grid column: a name, two captions, a type string and a display Order. It
 * also derives an initial value from the type string.
 */
using System;

namespace QuataVik.Enterpise.Service.Core.Base
{
    public class FieldDefinition
    {
        public string Name { get; private set; }
        public string Caption { get; private set; }
        public string ECaption { get; private set; }
        public string Type { get; private set; }
        /// <summary>
        /// Order is the only property settable after construction; Grid.AddCol writes it.
        /// </summary>
        public int Order { get; set; }

        public FieldDefinition(string name, string caption, string eCaption, string type)
        {
            Name = name;
            Caption = caption;
            ECaption = eCaption;
            Type = type;
        }

        /// <summary>
        /// Tests the type string for markers with case-insensitive substring matches, in the order
        /// below, and returns the first match. Text, tree and folder types give an empty string;
        /// Boolean gives false; Date types give DateTime.MinValue; numeric and sum types give a
        /// boxed int 0; anything else gives null. For example, "N(12,2)" contains "N(" and returns
        /// 0.
        /// </summary>
        internal object? GetDefaultValueForField()
        {
            string type = Type;
            if (type.Contains("Tree(", StringComparison.InvariantCultureIgnoreCase) ||
                type.Contains("Folder(", StringComparison.InvariantCultureIgnoreCase) ||
                type.Contains("C(", StringComparison.InvariantCultureIgnoreCase) ||
                type.Contains("CH(", StringComparison.InvariantCultureIgnoreCase))
                return String.Empty;
            if (type.Contains("Boolean", StringComparison.InvariantCultureIgnoreCase))
                return false;
            if (type.Contains("Date", StringComparison.InvariantCultureIgnoreCase) ||
                type.Contains("DateLong", StringComparison.InvariantCultureIgnoreCase) ||
                type.Contains("DateRep", StringComparison.InvariantCultureIgnoreCase))
                return DateTime.MinValue;
            if (type.Contains("N(", StringComparison.InvariantCultureIgnoreCase) ||
                type.Contains("NP(", StringComparison.InvariantCultureIgnoreCase) ||
                type.Contains("Summa", StringComparison.InvariantCultureIgnoreCase) ||
                type.Contains("SummaP", StringComparison.InvariantCultureIgnoreCase))
                return 0;
            return null;
        }
    }
}
