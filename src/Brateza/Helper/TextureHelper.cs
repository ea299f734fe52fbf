/*
 * Shrinks a texture by an integer factor, building each output pixel from the average of the 2x2
 * block at the corner of its source block. It returns a new texture with the original's name and
 * format and no mipmaps.
 */
using UnityEngine;
namespace Brateza.Helper {
public static class TextureHelper {

	public static Texture2D GetResizeTexture( Texture2D originalTexture , float resizeRatio )
	{
		// Ratios of 1 or more return the original object, not a copy.
		if( resizeRatio >= 1.0f )
		{
			return originalTexture;
		}
		
		if( resizeRatio < float.Epsilon )
		{
			// Zero, negative or tiny ratios become 1, giving factor 1: an output of the same size
			// in which each pixel is averaged with its neighbours at +1 column, +1 row and both.
			resizeRatio = 1f;
		}
		// The factor is truncated: ratio 0.3 gives 1/0.3 = 3.33, so factor 3, and a 100x50 source
		// becomes 33x16, each output pixel averaging 2x2 of its 3x3 block.
		int bitTimes = (int)(1.0f / resizeRatio);
		
		if( bitTimes == 0 )
		{
			return originalTexture;
		}
		
		int originWidth = originalTexture.width;
		int originHeight = originalTexture.height;
		
		int cutWidth = originWidth / bitTimes;
		int cutHeight = originHeight / bitTimes;
		
		// GetPixels needs a readable texture, and its array runs row by row, so source pixel (x,
		// y) sits at y*originWidth + x.
		Color[] originPixels = originalTexture.GetPixels();
		
		int originPixelsLen = originPixels.Length;
		
		int len = cutWidth * cutHeight;
		
		Color[] retPixels = new Color[ len ];
		
		for( int i = 0 ; i < cutHeight ; ++i )
		{
			int retIndexY = i * cutWidth;
			int originIndexY = i * originWidth * bitTimes;
			for( int j = 0 ; j < cutWidth ; ++j )
			{
				float r = 0f , g = 0f , b = 0f , a = 0f;
				
				Color pixelOrigin00 = Color.black , pixelOrigin01 = Color.black 
					, pixelOrigin10 = Color.black , pixelOrigin11 = Color.black;
					
				int originIndex = 0 , jTimes = j * bitTimes;
				originIndex = originIndexY + jTimes;
				
				// Samples past the array's end stay Color.black, with alpha 1, and still count in
				// the average of four.
				if( originPixelsLen > originIndex )
				{
					pixelOrigin00 = originPixels[ originIndex ];
				}
				
				originIndex = originIndexY + jTimes + 1;
				if( originPixelsLen > originIndex )
				{
					pixelOrigin01 = originPixels[ originIndex ];
				}
				
				originIndex = originIndexY + originWidth + jTimes;
				if( originPixelsLen > originIndex )
				{
					pixelOrigin10 = originPixels[ originIndex ];
				}
				
				originIndex = originIndexY + originWidth +  jTimes + 1;
				if( originPixelsLen > originIndex )
				{
					pixelOrigin11 = originPixels[ originIndex ];
				}
				
				r = pixelOrigin00.r + pixelOrigin01.r + pixelOrigin10.r + pixelOrigin11.r;
				g = pixelOrigin00.g + pixelOrigin01.g + pixelOrigin10.g + pixelOrigin11.g;
				b = pixelOrigin00.b + pixelOrigin01.b + pixelOrigin10.b + pixelOrigin11.b;
				a = pixelOrigin00.a + pixelOrigin01.a + pixelOrigin10.a + pixelOrigin11.a;
					
				retPixels[ retIndexY + j ] = new Color( r / 4f , g / 4f , b / 4f , a / 4f );
			}
		}
		
		Texture2D retTexture = new Texture2D( cutWidth , cutHeight , originalTexture.format , false );
		retTexture.name = originalTexture.name;
		retTexture.SetPixels( retPixels );
		retTexture.Apply(true);
		
		return retTexture;
	}
	
}
}
