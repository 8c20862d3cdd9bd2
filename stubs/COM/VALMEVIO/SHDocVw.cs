// COM type-library declarations for SHDocVw (Microsoft Internet Controls, shdocvw.dll), as an interop import
// declares them, with only the members VALMEVIO calls. Declarations only: COM objects cannot be created under Mono.
using System.Runtime.InteropServices;

namespace SHDocVw
{
    /// <summary>Internet Explorer（IWebBrowser2 をディスパッチで呼ぶ）</summary>
    [ComImport, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), CoClass(typeof(InternetExplorerClass))]
    public interface InternetExplorer
    {
        [DispId(104)]
        void Navigate(string URL, [Optional] ref object Flags, [Optional] ref object TargetFrameName, [Optional] ref object PostData, [Optional] ref object Headers);

        [DispId(402)]
        bool Visible { get; set; }

        [DispId(405)]
        int ToolBar { get; set; }

        [DispId(406)]
        bool MenuBar { get; set; }

        [DispId(407)]
        bool FullScreen { get; set; }

        [DispId(555)]
        bool AddressBar { get; set; }
    }

    [ComImport, Guid("0002DF01-0000-0000-C000-000000000046"), ClassInterface(ClassInterfaceType.None)]
    public class InternetExplorerClass
    {
    }
}
