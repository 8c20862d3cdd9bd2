// COM type-library declarations for Shell32 (Microsoft Shell Controls And Automation, shell32.dll), as an interop
// import declares them, with only the members VALMEVIO calls (the Shell object itself is created by CLSID through
// dynamic, so no Shell class is declared). Declarations only: COM objects cannot be created under Mono.
using System.Runtime.InteropServices;

namespace Shell32
{
    /// <summary>フォルダ内の項目</summary>
    [ComImport, Guid("FAC32C80-CBE4-11CE-8350-444553540000"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FolderItem
    {
        [DispId(0x60020005)]
        object GetLink { get; }

        [DispId(0x60020006)]
        object GetFolder { get; }
    }

    /// <summary>ショートカットのリンク（IShellLinkDual2。メンバーは dynamic で呼ぶ）</summary>
    [ComImport, Guid("317EE249-F12E-11D2-B1E4-00C04F8EEB3E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ShellLinkObject
    {
    }
}
