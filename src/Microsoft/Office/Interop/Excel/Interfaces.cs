/*
 * Declares the Excel COM interfaces that ExcelWrapper drives. Workbooks adds or opens a workbook,
 * Sheets looks up and enumerates its sheets, and Range reports size and position and carries cell
 * values and number formats. Each is marked ComImport and TypeIdentifier with a GUID, so the
 * runtime treats it as the same type as Excel's interface with that GUID.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("000208D7-0000-0000-C000-000000000046")]
    public interface Sheets : IEnumerable
    {
        /// <summary>
        /// Takes a sheet name or a 1-based number, and ExcelWrapper passes both kinds. It returns
        /// the sheet as a late-bound IDispatch object that callers cast to Worksheet. SheetNames
        /// reads the names by enumerating through IEnumerable.
        /// </summary>
        [IndexerName("_Default")]
        [DispId(0)]
        object this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [DispId(0)] [return: MarshalAs(UnmanagedType.IDispatch)] [MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

    /// <summary>
    /// Range is dispatch-only, so every member call goes through IDispatch.Invoke with its DispId
    /// rather than through a vtable slot. The member order here does not matter, but each DispId
    /// must match Excel's.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("00020846-0000-0000-C000-000000000046")]
    public interface Range : IEnumerable
    {
        [DispId(240)]
        int Column { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(240)] get; }

        [DispId(241)]
        Range Columns { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(241)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Counts the rows or columns of the range it is called on. For a used area of A1:C5,
        /// UsedRange.Rows.Count is 5 and UsedRange.Columns.Count is 3.
        /// </summary>
        [DispId(118)]
        int Count { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(118)] get; }

        [IndexerName("_Default")]
        [DispId(0)]
        object this[[In, Optional, MarshalAs(UnmanagedType.Struct)] object RowIndex, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ColumnIndex] { [DispId(0), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Struct)] get; [DispId(0), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [param: In, Optional, MarshalAs(UnmanagedType.Struct)] set; }

        [DispId(193)]
        object NumberFormat { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(193)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(193)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }

        /// <summary>
        /// Keeps the top-left cell and sets a new size. SheetToValueArray clips the used range with
        /// it, so 3000 used rows with maxRows 1000 give a 1000-row range.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(256)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [SpecialName]
        Range get_Resize([In, Optional, MarshalAs(UnmanagedType.Struct)] object RowSize, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ColumnSize);

        [DispId(257)]
        int Row { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(257)] get; }

        [DispId(258)]
        Range Rows { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(258)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// get_Value and set_Value share DispId 6 because they are the read and write halves of
        /// Value, which takes a data-type argument. SheetToValueArray passes xlRangeValueDefault
        /// here.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(6)]
        [SpecialName]
        [return: MarshalAs(UnmanagedType.Struct)]
        object get_Value([In, Optional, MarshalAs(UnmanagedType.Struct)] object RangeValueDataType);

        /// <summary>
        /// ValueArrayToSheet passes Type.Missing as the data type and passes p1 as a 0-based
        /// object[,] sized to the target range.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(6)]
        [SpecialName]
        void set_Value([In, Optional, MarshalAs(UnmanagedType.Struct)] object RangeValueDataType, [In, Optional, MarshalAs(UnmanagedType.Struct)] object p1);

    }


    [TypeIdentifier]
    [ComImport]
    [DefaultMember("_Default")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("000208DB-0000-0000-C000-000000000046")]
    public interface Workbooks : IEnumerable
    {
        /// <summary>
        /// LCIDConversion(1) makes the runtime insert the current locale id as the unmanaged
        /// argument at zero-based position 1, right after Template.
        /// </summary>
        [DispId(181)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [LCIDConversion(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Workbook Add([In, Optional, MarshalAs(UnmanagedType.Struct)] object Template);

        /// <summary>
        /// Here the locale id goes after all 15 declared arguments. ExcelWrapper.Open supplies only
        /// Filename, a missing UpdateLinks and ReadOnly set to true. C# lets the remaining optional
        /// arguments be omitted, and they reach Excel as missing.
        /// </summary>
        [LCIDConversion(15)]
        [DispId(1923)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Workbook Open([In, MarshalAs(UnmanagedType.BStr)] string Filename, [In, Optional, MarshalAs(UnmanagedType.Struct)] object UpdateLinks, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ReadOnly, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Format, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Password, [In, Optional, MarshalAs(UnmanagedType.Struct)] object WriteResPassword, [In, Optional, MarshalAs(UnmanagedType.Struct)] object IgnoreReadOnlyRecommended, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Origin, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Delimiter, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Editable, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Notify, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Converter, [In, Optional, MarshalAs(UnmanagedType.Struct)] object AddToMru, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Local, [In, Optional, MarshalAs(UnmanagedType.Struct)] object CorruptLoad);
    }
}
