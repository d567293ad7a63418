/*
 * Declares a dual COM interface with a single method taking a file name.
 */
using System;
using System.Runtime.InteropServices;

namespace SytaFen
{
    [Guid("5D6E8BC0-EF77-4EBF-AFA1-24EE65B4A60C")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IFileOperations
    {
        void OpenFile(string filename);
    }
}
