namespace VALMEVIO
{
    /// <summary>モニター</summary>
    public class class_Monitor
    {
    }
}
