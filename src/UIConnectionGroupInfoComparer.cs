using System.Collections.Generic;
using System.Linq;

namespace ZalriLio.SQLQueryKeeper
{
  public sealed class UIConnectionGroupInfoComparer : IEqualityComparer<ZalrilioUIConnectionGroupInfo>
  {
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
      IEnumerable<string> first = groupA.Select((ZalrilioUIConnectionInfo connectionInfo) => connectionInfo.ServerName);
      IEnumerable<string> second = groupB.Select((ZalrilioUIConnectionInfo connectionInfo) => connectionInfo.ServerName);
      return new HashSet<string>(first).SetEquals(second);
    }

    public int GetHashCode(ZalrilioUIConnectionGroupInfo connectionGroupInfo)
    {
      int num = 17;
      foreach (ZalrilioUIConnectionInfo item in connectionGroupInfo)
      {
        num *= 19 + item.ServerName.GetHashCode();
      }
      return num;
    }
  }
}
