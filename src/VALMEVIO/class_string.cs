namespace VALMEVIO
{
    /// <summary>文字列。</summary>
    public static class class_string
    {
    }
}
