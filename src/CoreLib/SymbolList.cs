// Stand-in for the program's hidden string table, which is not in the tree.
// Each id and each named constant gives a distinct, stable token of letters and digits;
// nothing is decoded and no plain text is held here.
namespace CoreLib
{
    public static class SymbolList
    {
        public const string ERROR_NO_PROTOCOL = "C1";
        public const string DisabledField = "C2";
        public const string PhoneField = "C3";
        public const string ReferenceField = "C4";
        public const string LabelField = "C5";
        public const string WidthField = "C6";
        public const string HeightField = "C7";
        public const string FocusField = "C8";
        public const string BlurField = "C9";
        public const string ClickField = "C10";
        public const string AttributeField = "C11";
        public const string SelectedField = "C12";
        public const string ValueField = "C13";

        public static string QuoteDirectory(int id)
        {
            return "S" + id;
        }
    }
}
