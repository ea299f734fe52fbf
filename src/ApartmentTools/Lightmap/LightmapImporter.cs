/*
 * Loads lightmap textures and a compressed index asset from an asset bundle, installs the textures
 * into LightmapSettings, then applies per-renderer lightmap indices to the given room transforms.
 * Import sorts the textures into far and near slots. ImportLightmapInfo sets the textures first so
 * their index offset is known, and SetIndex decompresses the data and hands it to
 * LightmapSerializer.ReadRooms. Any exception during Import is caught and logged.
 */
using UnityEngine;

using System;
using System.IO;
using System.Collections.Generic;

namespace ApartmentTools.Lightmap
{
	public class LightmapImporter
	{
		#region Public functions 
		public static void Import(Transform[] modifiedRoomGroups, AssetBundle bundle, bool appendMode)
		{
			try{
				 
				LightmapObject lightmapObject = new LightmapObject ();
				// The first TextAsset in the bundle is taken as the index data.
				lightmapObject.data = bundle.LoadAll (typeof(TextAsset))[0] as TextAsset;
				UnityEngine.Object[] assetLightMaps = bundle.LoadAll (typeof(Texture2D));
				int lightmapCount = assetLightMaps.Length;
				lightmapObject.lightmaps=new Texture2D[lightmapCount];
				for (int i = 0; i < lightmapCount; i++) {
					Texture2D lightmap=assetLightMaps[i] as Texture2D;
					string name =lightmap.name;
					// The number after the last '-' picks the pair, and the character just before
					// the '-' picks the slot: 'r' goes to the even (far) slot, anything else to
					// the odd (near) one. For a texture named "ar-3", lastIdx is 3, idx is 3 and
					// name[1] is 'r', so destIdx is 6; "ad-3" would give 7.
					int lastIdx = name.LastIndexOf("-")+1;
					string subIdx=name.Substring(lastIdx,name.Length-lastIdx);
					int idx= int.Parse(subIdx);
					int destIdx=-1;
					if(name[lastIdx-2]=='r')
					{
						destIdx=(idx<<1);
					}else
					{
						destIdx=(idx<<1)+1;
					}
					lightmapObject.lightmaps[destIdx]=lightmap;
				}
				
				ImportLightmapInfo(modifiedRoomGroups,lightmapObject, appendMode);
			}catch(Exception ex){
				Debug.LogError ("Lightmap error!!"+ex.Message);
			}
		}
		
		public static void ImportLightmapInfo(Transform[] modifiedRoomGroups,LightmapObject lightmapObject, bool appendMode)
		{
			int lightmapIndexOffset = 0;
			Texture2D[] lightmaps = lightmapObject.lightmaps;
			if(lightmaps != null)
            {
                SetLightmaps(lightmapObject.lightmaps, appendMode,out lightmapIndexOffset);
            }
			
			TextAsset data = lightmapObject.data;
			if(data != null)
            {
                SetIndex(modifiedRoomGroups,data,lightmapIndexOffset);
            }
		}

        private static void SetIndex(Transform[] rooms,TextAsset data, int lightmapIndexOffset)
        {
            using (MemoryStream memStreamIn = new MemoryStream(data.bytes))
            {
				using(MemoryStream memStreamOut = new MemoryStream())
				{
                	SevenZipHelper.DecompressFileLZMA (memStreamIn, memStreamOut);
                	memStreamOut.Position = 0;
                	LightmapSerializer.ReadRooms (memStreamOut, rooms, lightmapIndexOffset);
				}
            }
        }


        private static void SetLightmaps(Texture2D[] lightmaps, bool appendMode,out int appendedIndex)
        {
            List<LightmapData> maps = new List<LightmapData>();
			appendedIndex = 0;
			// In append mode the existing scene lightmaps are kept and the new ones follow them.
			// appendedIndex is therefore their count: with 3 existing lightmaps it is 3, and every
			// stored index is shifted by 3 in ReadRooms.
			if(appendMode)
			{
				maps.AddRange(LightmapSettings.lightmaps);
				appendedIndex = maps.Count;
			}
			int lightmapLen = lightmaps.Length;
            // Takes the array in pairs: each even entry becomes lightmapFar and the following odd
            // entry lightmapNear, or null when the array has an odd length.
            for (int i = 0; i < lightmapLen;i += 2)
            {
                LightmapData mapData = new LightmapData();
                mapData.lightmapFar = lightmaps[i];
                int nextIdx = i + 1;
                mapData.lightmapNear = nextIdx >= lightmapLen ? null : lightmaps[nextIdx];
                maps.Add(mapData);
            }

            LightmapSettings.lightmaps = maps.ToArray();
        }


        #endregion
    }
}
