using System;

namespace Utils
{
    public static class FormManagerDirectoryTable
    {
        /// <summary>The TypeCode of a type; an enum gives its underlying type's code.</summary>
        public static TypeCode QuoteDirectory(Type currentFilter) => Type.GetTypeCode(currentFilter);

        /// <summary>The TypeCode of a value; null gives Empty.</summary>
        public static TypeCode QuoteDirectory(object currentFilter) => Convert.GetTypeCode(currentFilter);
    }
}
