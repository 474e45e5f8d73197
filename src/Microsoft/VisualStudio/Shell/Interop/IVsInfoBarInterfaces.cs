/*
 * COM interface declarations for Visual Studio info bars, marked TypeIdentifier so they are
 * type-equivalent with the shell's own definitions of the same Guid. A factory turns an info bar
 * model into a UI element, a host shows that element, and an event sink registered on the element
 * through Advise is told when the bar closes or an action item is clicked. The clicked action item
 * carries its ActionContext.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell.Interop
{
    /// <summary>
    /// InterfaceIsIUnknown gives an early-bound vtable whose slot order follows declaration order,
    /// so members here must not be reordered or inserted.
    /// </summary>
    [ComImport]
    [Guid("25482DB2-7BBA-49DF-841B-55A01D067679")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IVsInfoBarActionItem : IVsInfoBarTextSpan
    {
        [DispId(1610743808)]
        object ActionContext
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }
    }
    [ComImport]
    [Guid("5580AE4B-C849-41F8-BC4C-FA7D8207F293")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IVsInfoBarHost
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void AddInfoBar([In][MarshalAs(UnmanagedType.Interface)] IVsUIElement uiElement);
    }
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("C115D9E6-DB96-42B1-AE1A-71A5E3835D53")]
    [TypeIdentifier]
    public interface IVsInfoBarUIEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnClosed([In][MarshalAs(UnmanagedType.Interface)] IVsInfoBarUIElement infoBarUIElement);

        /// <summary>
        /// Both the element and the clicked item are passed, so one sink can serve several bars and
        /// tell their actions apart.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnActionItemClicked([In][MarshalAs(UnmanagedType.Interface)] IVsInfoBarUIElement infoBarUIElement, [In][MarshalAs(UnmanagedType.Interface)] IVsInfoBarActionItem actionItem);
    }
    [ComImport]
    [Guid("15C4AB06-6C7C-4ECB-85AB-FBC32801DA39")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IVsInfoBarUIFactory
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IVsInfoBarUIElement CreateInfoBar([In][MarshalAs(UnmanagedType.Interface)] IVsInfoBar infoBar);
    }
    [ComImport]
    [Guid("369C66D9-2A2B-49CF-9E17-83A1679475B6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier]
    public interface IVsInfoBarUIElement : IVsUIElement
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as an int instead of throwing, so callers must check it
        /// themselves.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        int Close();

        /// <summary>
        /// The cookie returned here identifies this sink's registration; like Close, failure comes
        /// back only as the returned HRESULT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        int Advise([In][MarshalAs(UnmanagedType.Interface)] IVsInfoBarUIEvents eventSink, out uint cookie);
    }
}
