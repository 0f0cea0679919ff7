namespace UMS.Common
{
    /// <summary>The product a program runs as.</summary>
    public enum Product
    {
        None
    }
}
