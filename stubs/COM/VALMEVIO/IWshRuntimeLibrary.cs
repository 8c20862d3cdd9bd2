// COM type-library declarations for IWshRuntimeLibrary (Windows Script Host Object Model, wshom.ocx), as an interop
// import declares them, with only the members VALMEVIO calls (the WshShell object itself is created by CLSID through
// dynamic, so no WshShell class is declared). Declarations only: COM objects cannot be created under Mono.
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    /// <summary>ショートカット (.lnk)</summary>
    [ComImport, Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWshShortcut
    {
        [DispId(1001)]
        string Description { get; set; }

        [DispId(1005)]
        string TargetPath { get; set; }

        [DispId(1007)]
        string WorkingDirectory { get; set; }

        [DispId(2001)]
        void Save();
    }
}
