/*
 * Declares three read-mode options, a record reader contract that combines IDataReader column
 * access with non-generic enumeration plus a readiness check, and a callback type that receives a
 * SqliteDatabase.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Channels;
using System.Runtime.CompilerServices;

namespace Storage
{
  public enum ReadMode
  {
    Default,
    Primary,
    Secondary,
  }
  public interface IRecordReader : IDataReader, IEnumerable
  {
    [SpecialName]
    bool IsReady();
  }
  public delegate void RecordCallback(SqliteDatabase database);
}
