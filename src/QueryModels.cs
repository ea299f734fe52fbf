/*
 * Query fields for a model lookup: host, brand, type, prefab and MayaName names, and a timestamp.
 */
using UnityEngine;
using System;

[System.Serializable]
public class QueryModels
{
    private string host;
    public string Host
    {
        get
        {
            if (!string.IsNullOrEmpty(host) && !host.StartsWith("http"))
            {
                return "http://" + host;
            }
            return host;
        }
        set { host = value; }
    }
    public string Brand = string.Empty;
    public string Type = string.Empty;
    public string PrefabName = string.Empty;
    public string MayaName;
    public long TimeStamp;
}
