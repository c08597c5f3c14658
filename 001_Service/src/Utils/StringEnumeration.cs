/*
 * Serves as a base for enumerations whose members are strings, compared ordinally and
 * case-sensitively with another member or a plain string. Derived classes create members through
 * the protected constructor, and a plain string converts implicitly.
 */
using System;

namespace QuataVik.Enterpise.Service.Utils
{
    /// <summary>
    /// Перечисление со строковыми значениями: сравнивается с другим значением или со строкой.
    /// </summary>
    public class StringEnumeration<T>
    {
        private readonly string value;

        protected StringEnumeration(string value)
        {
            // Null becomes empty, so GetHashCode and ToString never see null.
            this.value = value ?? string.Empty;
        }

        public static implicit operator StringEnumeration<T>(string value)
        {
            return new StringEnumeration<T>(value);
        }

        public static bool operator ==(StringEnumeration<T> left, StringEnumeration<T> right)
        {
            // Two null references are equal, but a null reference does not equal an instance
            // holding empty text, since null and empty strings differ.
            return string.Equals(left?.value, right?.value, StringComparison.Ordinal);
        }

        public static bool operator !=(StringEnumeration<T> left, StringEnumeration<T> right)
        {
            return !(left == right);
        }

        public static bool operator ==(StringEnumeration<T> left, string right)
        {
            return string.Equals(left?.value, right, StringComparison.Ordinal);
        }

        public static bool operator !=(StringEnumeration<T> left, string right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is StringEnumeration<T> other ? this == other : obj is string text && this == text;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return value;
        }
    }
}
