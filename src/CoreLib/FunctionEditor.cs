namespace CoreLib
{
    /// <summary>
    /// Type of StreamLoader's functionEditor field; nothing in the code reads the field.
    /// </summary>
    public class FunctionEditor
    {
    }
}
