namespace VALMEVIO
{
    /// <summary>アセンブリ（class_Path_And_Name.assembly の基底）</summary>
    public class assembly
    {
    }
}
