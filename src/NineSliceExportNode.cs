/*
 * Component mapping string keys to NineSliceInfo entries; the dictionary starts null.
 */
using UnityEngine;
using System.Collections.Generic;

public class NineSliceExportNode : MonoBehaviour
{
    public Dictionary<string, NineSliceInfo> infoDict;
}
