/*
 * Declares a click handler signature: a COM button plus a by-reference cancel flag.
 */
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.CommandBars
{
    /// <summary>
    /// TypeIdentifier enables type equivalence through this scope and name.
    /// </summary>
    [TypeIdentifier("1cba492e-7263-47bb-87fe-639000619b15", "Microsoft.VisualStudio.CommandBars._CommandBarButtonEvents_ClickEventHandler")]
    public delegate void _CommandBarButtonEvents_ClickEventHandler(
        [MarshalAs(UnmanagedType.Interface), In] CommandBarButton Ctrl,
        [In, Out] ref bool CancelDefault
    );
}
