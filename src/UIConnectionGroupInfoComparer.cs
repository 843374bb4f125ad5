/*
 * Treats two connection groups as equal when they contain the same set of server names, ignoring
 * order, duplicates and all other connection properties.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZalriLio.SQLQueryKeeper
{
  public sealed class UIConnectionGroupInfoComparer : IEqualityComparer<ZalrilioUIConnectionGroupInfo>
  {
    /// <summary>
    /// Two references that compare equal with == give true, and a single null gives false. Example:
    /// servers {A, B, A} equal {B, A}.
    /// </summary>
    public bool Equals(ZalrilioUIConnectionGroupInfo groupA, ZalrilioUIConnectionGroupInfo groupB)
    {
      if (groupA == groupB)
      {
        return true;
      }
      if (groupA == null || groupB == null)
      {
        return false;
      }
      IEnumerable<string> first = groupA.Select(connectionInfo => connectionInfo.ServerName);
      IEnumerable<string> second = groupB.Select(connectionInfo => connectionInfo.ServerName);
      return new HashSet<string>(first).SetEquals(second);
    }

    public int GetHashCode(ZalrilioUIConnectionGroupInfo connectionGroupInfo)
    {
      int hash = 17;
      foreach (ZalrilioUIConnectionInfo item in connectionGroupInfo)
      {
        hash *= 19 + item.ServerName.GetHashCode();
      }
      return hash;
    }
  }
}
