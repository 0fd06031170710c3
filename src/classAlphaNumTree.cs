using System;
using System.Collections.Generic;

/// <summary>
/// A tree of objects keyed by string. Inserting a key that is already there replaces its value.
/// </summary>
public class classAlphaNumTree
{
    private SortedDictionary<string, object> cTree = new SortedDictionary<string, object>(StringComparer.Ordinal);

    public class classTraversalReport_Record
    {
        public string SearchKey;
        public object data;
    }

    public void Insert(ref object data, string key)
    {
        cTree[key] = data;
    }

    /// <summary>
    /// The value stored under key, or null when the key is absent.
    /// </summary>
    public object Search(string key)
    {
        object data;
        cTree.TryGetValue(key, out data);
        return data;
    }

    /// <summary>
    /// Every record, in key order.
    /// </summary>
    public List<classTraversalReport_Record> TraverseTree_InOrder()
    {
        List<classTraversalReport_Record> lstRetVal = new List<classTraversalReport_Record>();
        foreach (KeyValuePair<string, object> kvp in cTree)
        {
            classTraversalReport_Record cRecord = new classTraversalReport_Record();
            cRecord.SearchKey = kvp.Key;
            cRecord.data = kvp.Value;
            lstRetVal.Add(cRecord);
        }
        return lstRetVal;
    }
}
