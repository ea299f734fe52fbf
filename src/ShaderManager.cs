/*
 * Resolves shader names to Shader objects. Init takes an asset bundle and reads its tab-separated
 * ShaderLoadList into a table of path and name rows. GetShader tries Shader.Find, then a per-name
 * cache, then that table and the bundle, falling back to the built-in Diffuse shader. Every
 * result, fallbacks included, is cached by name, so later calls for the same name skip the lookup
 * and its error log. AdjustSpecialShader lowers colour alpha and shininess for four reflective
 * shader families on mobile players.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ShaderManager {
	private static Shader defaultShader;
	private static AssetBundle shaderBundle;
	private static Dictionary<string, Shader> shaderDict;
	/// <summary>
	/// Rows of [bundle asset path, shader name] with quotes stripped; only rows with exactly two
	/// columns are matched.
	/// </summary>
	private static string[][] shaderInfos;

	// 快速载入shader信息的文件
	// 此文件由新版导出工具生成
	// 这是一个制表符分割的文件，备注:""内的双引号是csv的转义字符，表明: 双引号中有一个分割符，并非分割行
	//		shader在unity中的路径					shader的名称
	//				SHADERDIRECTORY + "Normal/uniColor_Normal_pass1.shd"		"DF/Normal/uniColor/Normal_single_pass1"
	public static readonly string SHADER_INFO_FILE = "ShaderLoadList";
	
	public static Shader GetDefaultShader() {
		if (null == defaultShader) {
			defaultShader = Shader.Find("Diffuse");
		}
		return defaultShader;
	}

	public static void Init(AssetBundle assetBundle) {
		// Unload(false) frees the previous bundle but keeps assets already loaded from it, and
		// runs even when the new bundle is null.
		if (null != shaderBundle)
			shaderBundle.Unload(false);

		if (null == assetBundle) {
			Debug.LogError(string.Format("Assetbundle for shader is EMPTY."));
			return;
		}

		shaderBundle = assetBundle;

		var shaderInfoText = shaderBundle.Load(SHADER_INFO_FILE, typeof(TextAsset)) as TextAsset;
		if (null != shaderInfoText) {
			ProcessShaderAssetInfo(shaderInfoText.text);
		} else {
			Debug.LogError(string.Format("{0} NOT FIND In Shader Assetbundle.", SHADER_INFO_FILE));
		}
	}

	private static void ProcessShaderAssetInfo(string entireText) {
		shaderInfos = CSVReader.SplitCsvGrid_noSkipEmptyCol(entireText, new char[]{'\t'});
		
		if (null != shaderInfos) {
			for (int i = 0; i < shaderInfos.Length; i++) {
				string[] shaderPaths = shaderInfos[i];
				if (null == shaderPaths) continue;
				for (int j = 0; j < shaderPaths.Length; j++) {
					// Removes every double quote, including CSV escape quotes, leaving the plain
					// path or name.
					shaderPaths[j] = shaderPaths[j].Replace("\"", string.Empty);
				}
			}
		}
	}


	public static Shader GetShader(string shaderName) {
		Shader shader = Shader.Find(shaderName);
		
		if (shader != null)
		{
			return shader;
		}
		else
		{
			if (null == shaderDict) {
				shaderDict = new Dictionary<string, Shader>();
			}
			
			// A cached null is returned as the default shader but stays null in the cache.
			if (shaderDict.ContainsKey(shaderName)) {
				shader = shaderDict[shaderName];
				if (null == shader) {
					shader = GetDefaultShader();
					Debug.LogError(string.Format("Shader [{0}] is NULL", shaderName));
				}
				return shader;
			}
			
			string shaderPath = string.Empty;
			
			if (null != shaderInfos) {
				for (int i = 0; i < shaderInfos.Length; i++) {
					string[] shaderInfo = shaderInfos[i];
					if (null != shaderInfo && shaderInfo.Length == 2 && string.Equals(shaderName, shaderInfo[1])) {
						shaderPath = shaderInfo[0];
						break;
					}
				}
			} else {
				Debug.LogError(string.Format("{0} Not Initilized,Should CALL Init First.", typeof(ShaderManager)));
			}

			if (string.IsNullOrEmpty(shaderPath)) {
				Debug.LogError(string.Format("Shader which named [{0}] in editor Not Found.", shaderName));
			}

			shader = null;
			//现阶段shader的assetbundle打包使用了压缩
			if (null != shaderBundle && shaderBundle.Contains(shaderPath)) {
				shader = shaderBundle.Load(shaderPath, typeof(Shader)) as Shader;
			}
			
			if (null == shader) {
				shader = GetDefaultShader();
				Debug.LogError(string.Format("Shader [{0}] Not Found in assetbundle.", shaderName));
			}
			
			
			// Cannot hit a duplicate key: names already cached returned earlier.
			shaderDict.Add(shaderName, shader);
			
			return shader;
		}
	}

	public static void AdjustSpecialShader (Material mat, string shaderName) {
		// Has effect only on Android and iPhone players; elsewhere materials keep their values.
		if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer )
			return;
		
		// Matched by prefix, so names that extend any of these four also count.
		string[] theSpecialShader = new string[] { "Reflective/Bumped Diffuse", "Reflective/Bumped Specular", "Reflective/Diffuse", "Reflective/Specular" };
		bool isSpecialShader = false;
		for (int i=0, n=theSpecialShader.Length ; i<n ; i++) {
			if (shaderName.StartsWith(theSpecialShader[i])) {
				isSpecialShader = true;
				break;
			}
		}
		
		if (isSpecialShader) {
			Color clr = mat.GetColor("_Color");
			//降低Alpha
			clr.a = 0.25f;
			mat.SetColor("_Color", clr);
			//Reflective的高光太亮了，逆向在旧版代码中降低了
			mat.SetFloat("_Shininess", 0.8f);
		}
	}
	
	
}
