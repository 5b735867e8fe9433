namespace CyviNix
{
    /// <summary>
    /// Values of the ProxyMode setting, matched case-insensitively.
    /// </summary>
    public enum ProxyMode
    {
        NoProxy,
        Auto,
        Custom
    }
}
