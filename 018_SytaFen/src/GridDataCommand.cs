/*
 * Exposes a chosen block of a result grid (the selected rows, the selection, or the whole grid) as
 * a table through IGridDataCommand, and writes its rows into buffers handed out by a COM fetch
 * object. The constructor fixes the row and column index ranges from the command ID. The metadata
 * and GetCellData methods map table positions through those ranges into grid coordinates. FetchRow
 * reads one grid row per call, advancing curRow, and passes each cell to the static RowToBuffer,
 * which GridColumns also uses. RowToBuffer converts each value into the byte layout the fetcher
 * reports for that column and copies it into a buffer the fetcher allocates.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
namespace SytaFen
{
    public class GridDataCommand : IGridDataCommand
    {
        GridAccessor Grid;
        GridDataCommandID CommandID;
        /// <summary>
        /// Grid row indices to export; table row n is rows[n].
        /// </summary>
        IndexRanges rows;
        /// <summary>
        /// Grid column indices to export, starting at 1; table column n is cols[n].
        /// </summary>
        IndexRanges cols;
        /// <summary>
        /// Table row that the next FetchRow call reads.
        /// </summary>
        long curRow;

        public GridDataCommand(System.Windows.Forms.Control grid, GridDataCommandID cmdId) 
        {
            Grid = new GridAccessor(grid);
            CommandID = cmdId;
            rows = new IndexRanges();
            cols = new IndexRanges();

            // Selected rows with every column, the exact selection, or, for any other ID, every
            // row and column.
            switch (CommandID)
            {
                case GridDataCommandID.CopySelectedRows:
                    // Passing null for the columns takes only the rows from the selection.
                    Grid.GetSelRange(Grid.SelectedCells, rows, null);
                    cols.Add(1, Grid.ColCount);
                    break;

                case GridDataCommandID.CopySelection:
                    Grid.GetSelRange(Grid.SelectedCells, rows, cols);
                    break;

                default:
                    // Rows are numbered from 0 and columns from 1 here, which is why the name and
                    // type lookups subtract one while cell lookups pass the column unchanged.
                    rows.Add(0, Grid.RowCount - 1);
                    cols.Add(1, Grid.ColCount);
                    break;
            }

            curRow = 0;
        }

        public string ColumnName(int colIndex)
        {
            // Name and type lookups on the grid accessor are 0-based, hence the minus one on the
            // 1-based column entry.
            return Grid.ColumnName((int)cols[colIndex] - 1);
        }

        public int ColumnsCount()
        {
            return (int)cols.Count;
        }

        public string ColumnType(int colIndex)
        {
            return Grid.ColumnType((int)cols[colIndex] - 1);
        }

        public int Command()
        {
            return (int)CommandID;
        }

        public string GetCellData(long row, int col) 
        {
            // Cell lookups take the 1-based column entry as stored, together with the mapped row
            // entry.
            return Grid.GetCellDataAsString(rows[row], (int)cols[col]);
        }

        public long RowsCount()
        {
            return rows.Count;
        }

        /// <summary>
        /// Supplies the value of one output column by its 0-based position; a null return writes a
        /// null field.
        /// </summary>
        public delegate object GetFieldValue(int column);

        /// <summary>
        /// Fills one row: for each of colCount columns it asks getValue for the value, picks a byte
        /// layout from the fetcher's column type, and copies the bytes into a buffer from AllocBuf.
        /// fo must be an IUnknown for an object implementing Dbm.IDbManagerFetch; the wrapper is
        /// released when the row ends, including on early return or exception.
        /// </summary>
        public static void RowToBuffer(IntPtr fo, int colCount, GetFieldValue getValue)
        {
            Dbm.IDbManagerFetch fetcher = ((Dbm.IDbManagerFetch)System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(fo));

            try
            {
                for (int i = 0; i < colCount; i++)
                {
                    object val = getValue(i);
                    if (val == null)
                    {
                        // A null value asks for a buffer of size -1 and copies nothing.
                        fetcher.AllocBuf(-1);
                        continue;
                    }

                    int size;
                    IntPtr p;
                    byte[] buf = new byte[0];
                    // The layout follows the column's storage type as the fetcher reports it, not
                    // the value's .NET type; the casts below unbox, so the boxed value must be
                    // exactly the named type or an InvalidCastException is thrown.
                    Dbm.RawStrorage t = (Dbm.RawStrorage)fetcher.GetColumnType(i);

                    switch (t) 
                    {
                        case Dbm.RawStrorage.rsDOUBLE:
                            buf = BitConverter.GetBytes((double)val);
                            break;

                        case Dbm.RawStrorage.rsFLOAT:
                            buf = BitConverter.GetBytes((float)val);
                            break;

                        case Dbm.RawStrorage.rsBIT:
                        case Dbm.RawStrorage.rsBOOL:
                            buf = BitConverter.GetBytes((bool)val);
                            break;

                        case Dbm.RawStrorage.rsINT8:
                            // Both 8-bit kinds are widened to Int16 and take 2 bytes; e.g. sbyte
                            // -5 is written as the Int16 -5.
                            buf = BitConverter.GetBytes((Int16)((sbyte)val));
                            break;

                        case Dbm.RawStrorage.rsUINT8:
                            buf = BitConverter.GetBytes((Int16)((byte)val));
                            break;

                        case Dbm.RawStrorage.rsINT16:
                            buf = BitConverter.GetBytes((Int16)val);
                            break;

                        case Dbm.RawStrorage.rsUINT16:
                            buf = BitConverter.GetBytes((ushort)val);
                            break;

                        case Dbm.RawStrorage.rsINT32:
                        case Dbm.RawStrorage.rsINTERVALYM:
                            buf = BitConverter.GetBytes((int)val);
                            break;

                        case Dbm.RawStrorage.rsUINT32:
                            buf = BitConverter.GetBytes((uint)val);
                            break;

                        case Dbm.RawStrorage.rsINT64:
                            buf = BitConverter.GetBytes((long)val);
                            break;

                        case Dbm.RawStrorage.rsUINT64:
                            buf = BitConverter.GetBytes((ulong)val);
                            break;

                        case Dbm.RawStrorage.rsWCHAR:
                            // Text goes out as the UTF-16 bytes of a SqlString.
                            buf = new SqlString(val.ToString()).GetUnicodeBytes();
                            break;

                        case Dbm.RawStrorage.rsBINARY:
                            buf = (byte[])val;
                            break;

                        case Dbm.RawStrorage.rsGUID:
                            buf = ((Guid)val).ToByteArray();
                            break;

                        case Dbm.RawStrorage.rsDECIMALSTR:
                            string num = val.ToString();
                            string sep = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                            // Decimal text always uses "." as its separator: under a culture with
                            // ",", the value 1.5 prints as "1,5" and is sent as "1.5".
                            if (sep != ".")
                            {
                                num = num.Replace(sep, ".");
                            }

                            // Encoded with Encoding.Default, not as Unicode.
                            buf = Encoding.Default.GetBytes(num);
                            break;

                        case Dbm.RawStrorage.rsDATE:
                        case Dbm.RawStrorage.rsTIME:
                        case Dbm.RawStrorage.rsDATETIME:
                        case Dbm.RawStrorage.rsDATETIMETZ:
                        case Dbm.RawStrorage.rsINTERVALDS:
                            {
                                // Date, time and interval values are assembled by a little-endian
                                // BinaryWriter over a memory stream; the fields that appear depend
                                // on the value's .NET type and on the column type.
                                BinaryWriter wr = new BinaryWriter(new MemoryStream());

                                byte b = 0;
                                // A TimeSpan is written either as a day-to-second interval or as a
                                // time of day; any other value is taken as a DateTime or
                                // DateTimeOffset.
                                if (val.GetType() == typeof(TimeSpan))
                                {
                                    TimeSpan ts = (TimeSpan)val;

                                    if (t == Dbm.RawStrorage.rsINTERVALDS)
                                    {
                                        // Interval layout: lead byte 10, then an Int16 sign (1 if
                                        // any of days, hours, minutes or seconds is negative),
                                        // then the absolute days, hours, minutes, seconds and
                                        // milliseconds times 1,000,000, each as UInt32. E.g.
                                        // -1.02:03:04.500 gives sign 1, then 1, 2, 3, 4,
                                        // 500000000.
                                        wr.Write((byte)10);
                                        wr.Write((Int16)(ts.Days >= 0 && ts.Hours >= 0 && ts.Minutes >= 0 && ts.Seconds >= 0 ? 0 : 1));
                                        wr.Write((UInt32)Math.Abs(ts.Days));
                                        wr.Write((UInt32)Math.Abs(ts.Hours));
                                        wr.Write((UInt32)Math.Abs(ts.Minutes));
                                        wr.Write((UInt32)Math.Abs(ts.Seconds));
                                        wr.Write((UInt32)(Math.Abs(ts.Milliseconds) * 1000000));
                                        buf = ((MemoryStream)wr.BaseStream).ToArray();
                                        break;
                                    }

                                    // Time-of-day layout: lead byte 2 without milliseconds or 6
                                    // with them, then hour, minute and second bytes; with
                                    // milliseconds, a byte 3 and the milliseconds times 1,000,000
                                    // as UInt32 follow. E.g. 13:05:09.250 gives 6, 13, 5, 9, 3,
                                    // 250000000.
                                    if (ts.Milliseconds == 0)
                                    {
                                        b = (byte)2;
                                    }
                                    else
                                    {
                                        b = (byte)(2 + 4);
                                    }

                                    wr.Write(b);
                                    wr.Write((byte)ts.Hours);
                                    wr.Write((byte)ts.Minutes);
                                    wr.Write((byte)ts.Seconds);
                                    if (ts.Milliseconds != 0)
                                    {
                                        wr.Write((byte)3);
                                        wr.Write((UInt32)(ts.Milliseconds * 1000000));
                                    }
                                }
                                else 
                                {
                                    // For a DateTimeOffset the clock time without its offset is
                                    // written, and the offset follows at the end.
                                    bool v = (val.GetType() == typeof(DateTimeOffset));
                                    DateTime dt;

                                    if (v)
                                    {
                                        dt = ((DateTimeOffset)val).DateTime;
                                    }
                                    else 
                                    {
                                        dt = (DateTime)val;
                                    }

                                    // Lead byte flags: a DateTimeOffset always gets date, time,
                                    // fraction and time zone, whatever the column type. A DateTime
                                    // gets date only for rsDATE; for rsTIME it gets time, plus
                                    // fraction when milliseconds are non-zero; otherwise it gets
                                    // date, time and fraction.
                                    if (v)
                                    {
                                        b = (int)Dbm.DbManager.dtpDate | (int)Dbm.DbManager.dtpTime | (int)Dbm.DbManager.dtpFraction | (int)Dbm.DbManager.dtpTimeZone;
                                    }
                                    else if (t == Dbm.RawStrorage.rsDATE)
                                    {
                                        b = (int)Dbm.DbManager.dtpDate;
                                    }
                                    else if (t == Dbm.RawStrorage.rsTIME)
                                    {
                                        b = (int)Dbm.DbManager.dtpTime;
                                        if (dt.Millisecond != 0)
                                        {
                                            b |= (byte)Dbm.DbManager.dtpFraction;
                                        }
                                    }
                                    else
                                    {
                                        b = (int)Dbm.DbManager.dtpDate | (int)Dbm.DbManager.dtpTime | (int)Dbm.DbManager.dtpFraction;
                                    }

                                    wr.Write(b);
                                    // Each flagged part is written in this fixed order: year as
                                    // Int16 with month and day bytes, then hour, minute and second
                                    // bytes, then byte 3 with the milliseconds times 1,000,000,
                                    // then the offset.
                                    if ((b & (int)Dbm.DbManager.dtpDate) != 0)
                                    {
                                        wr.Write((Int16)dt.Year);
                                        wr.Write((byte)dt.Month);
                                        wr.Write((byte)dt.Day);
                                    }

                                    if ((b & (int)Dbm.DbManager.dtpTime) != 0)
                                    {
                                        wr.Write((byte)dt.Hour);
                                        wr.Write((byte)dt.Minute);
                                        wr.Write((byte)dt.Second);
                                    }

                                    if ((b & (int)Dbm.DbManager.dtpFraction) != 0)
                                    {
                                        wr.Write((byte)3);
                                        wr.Write((UInt32)(dt.Millisecond * 1000000));
                                    }

                                    if ((b & (int)Dbm.DbManager.dtpTimeZone) != 0)
                                    {
                                        DateTimeOffset dv = (DateTimeOffset)val;
                                        TimeSpan ts = dv.Offset;
                                        // Offset hours and minutes are written as signed bytes;
                                        // +05:30 gives 5 and 30, and -03:30 gives -3 and -30.
                                        wr.Write((sbyte)ts.Hours);
                                        wr.Write((sbyte)ts.Minutes);
                                    }
                                }

                                buf = ((MemoryStream)wr.BaseStream).ToArray();
                                break;
                            }

                        default:
                            buf = Encoding.Default.GetBytes(val.ToString());
                            break;
                    }

                    size = buf.Length;
                    p = fetcher.AllocBuf(size);

                    // A null buffer stops the row early; the finally block releases the fetcher.
                    if (p == IntPtr.Zero)
                    {
                        return;
                    }

                    // An empty buffer, such as one for an empty string, gets its zero-size
                    // allocation but no copy.
                    if (size > 0)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(buf, 0, p, size);
                    }
                }
            }
            finally
            {
                // Releases the runtime wrapper obtained from fo, once per row.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(fetcher);
            }
        }

        /// <summary>
        /// Reads grid row rows[curRow]. Cells implementing INullable are unwrapped: they become
        /// null when IsNull, and otherwise their Value property is read through Utils.REF.GetProp,
        /// so RowToBuffer sees either a null or the plain value. Each call advances curRow by one.
        /// </summary>
        public void FetchRow(IntPtr fo)
        {
            RowToBuffer(fo, ColumnsCount(), (int c) => {
                object val = Grid.GetCellData(rows[curRow], (int)cols[c]);
                if (val is INullable) 
                {
                    if (((INullable)val).IsNull)
                    {
                        val = null;
                    }
                    else 
                    {
                        val = Utils.REF.GetProp(val, "Value");
                    } 
                }
                return val;
            });

            curRow++;
        }
    }
}
