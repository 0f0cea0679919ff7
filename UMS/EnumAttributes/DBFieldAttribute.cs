namespace UMS.EnumAttributes
{
    /// <summary>
    /// How a property is made as a table column: its name (default the property's), its length
    /// (0: 100, int.MaxValue: MAX) and whether it allows null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DBFieldAttribute : Attribute
    {
        public int FieldLength { get; set; }
        public string FieldName { get; set; }
        public bool AllowNull { get; set; } = true;
    }
}
