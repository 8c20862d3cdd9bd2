// Stand-in for the CLCONTRACTLib COM type library (the contract component CryptCtrl,
// CLSID B334A80E-E2CC-11D5-9B41-00004C97C718): declarations only, in the form tlbimp gives
// (interface + [CoClass] + [ComImport] class), holding just the members class_CLContract.cs calls.
// COM objects cannot be created under Mono (Marshal.GetTypeFromCLSID throws PlatformNotSupportedException).
// The type library itself is not at hand, so its interface IID is unknown: CryptCtrl is declared as a
// dispatch interface on IID_IDispatch, which every automation object answers, and its calls go through
// IDispatch. The CI data object is returned as dynamic (as an embedded interop type shows an IDispatch
// result); its getters (get_clearfile, get_info, ...) are called late-bound.
using System.Runtime.InteropServices;

namespace CLCONTRACTLib
{
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [CoClass(typeof(CryptCtrlClass))]
    public interface CryptCtrl
    {
        void Init(string InstallPath, string TempPath, string EtradePath);

        int CheckData(string FileName);

        int CheckDataExpFile(string FileName);

        int CheckDataInterFile(string FileName);

        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetCIDataFromClearFile(string FileName);

        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetCIDataFromExpFile(string FileName);

        /// <summary>Data: the file name (string) or the file contents (byte[]).</summary>
        [return: MarshalAs(UnmanagedType.IDispatch)]
        dynamic GetCIDataFromInterFile([MarshalAs(UnmanagedType.Struct)] object Data);

        object ErrorMes();
    }

    [ComImport, Guid("B334A80E-E2CC-11D5-9B41-00004C97C718"), ClassInterface(ClassInterfaceType.None)]
    public class CryptCtrlClass
    {
    }
}
