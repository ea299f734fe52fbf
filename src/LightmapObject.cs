/*
 * Holds a Texture2D array and one TextAsset together, with no behavior.
 */
using UnityEngine;
public class LightmapObject
{
    public Texture2D[] lightmaps;
    public TextAsset data;
}
