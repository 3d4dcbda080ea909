/*
 * Moves an entry to a new key by reading its value, removing the old key, then assigning it under
 * the new key.
 */
using System.Collections.Generic;

namespace LumitesterSC
{
  public static class DictionaryExtensions
  {
    public static void RenameKey<TKey, TValue>(this IDictionary<TKey, TValue> dic,
                                               TKey fromKey, TKey toKey)
    {
      TValue value = dic[fromKey];
      dic.Remove(fromKey);
      dic[toKey] = value;
    }
  }
}
