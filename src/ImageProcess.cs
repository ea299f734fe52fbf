/*
 * Applies per-pixel colour filters, 3x3 convolution kernels, flips, pixelation and repeated blurs
 * to Unity textures, reading the source with GetPixel or GetPixels, so the source must be
 * CPU-readable. Nearly every filter writes its result into a new ARGB32 texture with mipmaps,
 * calls Apply once all pixels are set, and returns it without changing the input. The kernel
 * filters only fill in a Matrix3x3 and hand it to Convolution3, which does the neighbourhood sums.
 * The multi-texture SetBlur overload runs blurSingle repeatedly over two colour arrays that swap
 * roles after each pass. SetColorize and SetNoise draw from UnityEngine.Random, so repeated calls
 * give different results.
 */
using UnityEngine;

public static class ImageProcess {

    /// <summary>
    /// Blurs the whole texture by passing a rectangle that covers every pixel to the rectangle
    /// overload.
    /// </summary>
    public static Texture2D SetBlur(Texture2D t, int size)
	{
        return SetBlur(t, size, new Rect(0f, 0f, t.width, t.height));
    }

    /// <summary>
    /// Each pixel inside the rectangle is set to the mean of the size x size block that starts at
    /// it, clipped at the right and top edges, so the block is not centred on the pixel; pixels
    /// outside the rectangle keep their colour.
    /// </summary>
    public static Texture2D SetBlur(Texture2D t, int size, Rect rectangle)
    {
        Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
        temp.SetPixels(t.GetPixels());
        
        for (float i = rectangle.x; i < rectangle.x + rectangle.width; i++)
        {
            for (float j = rectangle.y; j < rectangle.y + rectangle.height; j++)
            {
                float avgR = 0, avgG = 0, avgB = 0, count = 0;
                // Averages are read only from t, never from temp, so blocks written by earlier
                // iterations do not feed later averages; because the loops run i then j upward,
                // the last block written over a pixel is the one that starts at it.
                for (int ix = (int)i; ix < i + size && ix < t.width; ix++)
                {
                    for (int iy = (int)j; iy < j + size && iy < t.height; iy++)
                    {
                        Color currentPixel = t.GetPixel(ix, iy);

                        avgR += currentPixel.r;
                        avgG += currentPixel.g;
                        avgB += currentPixel.b;
                        count++;
                    }
                }
                avgR = avgR / count;
                avgG = avgG / count;
                avgB = avgB / count;
                // Writes stop at the rectangle's right and top edges.
                for (int ix = (int)i; ix < i + size && ix < t.width && ix < rectangle.x + rectangle.width; ix++)
                {
                    for (int iy = (int)j; iy < j + size && iy < t.height && iy < rectangle.y + rectangle.height; iy++)
                    {
                        // The three-argument Color sets alpha to 1, so blurred pixels lose any
                        // transparency the source had.
                        temp.SetPixel(ix, iy, new Color(avgR, avgG, avgB));
                    }
                }
            }
        }

        temp.Apply();
        return temp;
    }

    /// <summary>
    /// Converts each pixel to a luminance grey, then tints it by scaling green and blue down,
    /// keeping the source alpha.
    /// </summary>
    public static Texture2D SetSepia(Texture2D t)
    {
        Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
        Color[] tempColors = t.GetPixels();

        for(int i = 0; i < tempColors.Length; i++)
        {
            float alpha = tempColors[i].a;
            // Weighted luminance; for example pure green (0,1,0) gives 0.587, and a mid grey 0.5
            // becomes (0.5, 0.475, 0.41) after the tint below.
            float l = tempColors[i].r * .299f + tempColors[i].g * .587f + tempColors[i].b * .114f;
            Color finalColor = new Color(l, l, l);

            tempColors[i] = new Color(finalColor.r * 1f, finalColor.g * .95f, finalColor.b * .82f, alpha);
        }
		
		temp.SetPixels (tempColors);
		temp.Apply ();
        return temp;
    }

    /// <summary>
    /// Alternate spelling that forwards to SetGrayscale.
    /// </summary>
    public static Texture2D SetGreyscale(Texture2D t)
	{
		return SetGrayscale (t);
	}


	/// <summary>
	/// Replaces R, G and B with their plain mean; the three-argument Color sets alpha to 1.
	/// </summary>
	public static Texture2D SetGrayscale(Texture2D t)
	{
		Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
		Color[] tempTex = t.GetPixels();

		for(int i = 0; i < tempTex.Length; i++)
		{
			tempTex[i] = new Color((tempTex[i].r + tempTex[i].g + tempTex[i].b) / 3, (tempTex[i].r + tempTex[i].g + tempTex[i].b) / 3, (tempTex[i].r + tempTex[i].g + tempTex[i].b) / 3);
		}
		
		temp.SetPixels(tempTex);
		temp.Apply();
		return temp;
	}

	/// <summary>
	/// Mirrors across the vertical axis when horizontal is set and across the horizontal axis when
	/// vertical is set, writing each source pixel to its mirrored position in a new texture.
	/// </summary>
	public static Texture2D SetFlip(Texture2D t, bool vertical, bool horizontal)
	{
		Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);

		if (horizontal && !vertical) {
			for (int x = 0; x < t.width; x++) {
				for (int y = 0; y < t.height; y++) {

					Color tempColor = t.GetPixel (x, y);
					temp.SetPixel (t.width - 1 - x, y, tempColor);
				}
			}
		} else if (vertical && !horizontal) {
			for (int x = 0; x < t.width; x++) {
				for (int y = 0; y < t.height; y++) {
					
					Color tempColor = t.GetPixel (x, y);
					temp.SetPixel (x, t.height - 1 - y, tempColor);
				}
			}
		} else {
			// Reached when both flags are set or both are clear: the ternaries then flip both
			// axes, or copy the image unchanged.
			for (int x = 0; x < t.width; x++) {
				for (int y = 0; y < t.height; y++) {
					
					Color tempColor = t.GetPixel (x, y);
					temp.SetPixel (horizontal ? t.width - 1 - x : x, vertical ? t.height - 1 - y : y, tempColor);
				}
			}
		}

		temp.Apply ();
		return temp;
	}

	/// <summary>
	/// Splits the texture into size x size blocks from the bottom-left corner and fills each block
	/// with the single pixel sampled near its centre.
	/// </summary>
	public static Texture2D SetPixelate(Texture2D t, int size )
	{
		Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);

		Rect source = new Rect (0, 0, t.width, t.height);

		for (float i = source.x; i < (source.x + source.width) && i < t.width; i += size)
		{
			for (float j = source.y; j < (source.y + source.height) && j < t.height; j += size)
			{
				int xOffset = size/2;
				int yOffset = size/2;

				// Pulls the sample point back inside the texture for blocks cut off at the right
				// or top edge; for example with width 10 and size 4, the block at i = 8 starts
				// with offset 2, 10 is out of range, so it samples x = 9.
				while(i + xOffset >= t.width)
				{
					xOffset--;
				}

				while(j + yOffset >= t.height)
				{
					yOffset--;
				}

				Color center = t.GetPixel ((int)i + xOffset, (int)j + yOffset);
				for (int ix = (int)i; ix < i + size && ix < t.width; ix++) {
					for (int iy = (int)j; iy < j + size && iy < t.height; iy++) {
						
						temp.SetPixel (ix, iy, center);
					}
				}
			}
		}
		
		temp.Apply();
		return temp;
	}

	/// <summary>
	/// Same equal-weight grey as SetGrayscale, but read and written pixel by pixel; alpha becomes
	/// 1.
	/// </summary>
	public static Texture2D SetBlackWhite(Texture2D t)
	{
		Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
		
		Rect source = new Rect (0, 0, t.width, t.height);
		
		for (float i = source.x; i < (source.x + source.width) && i < t.width; i ++) 
		{
			for (float j = source.y; j < (source.y + source.height) && j < t.height; j ++) 
			{
				Color t1 = t.GetPixel((int)i, (int)j);
				temp.SetPixel ((int)i, (int)j, new Color((t1.r + t1.g +t1.b)/3, (t1.r + t1.g +t1.b)/3, (t1.r + t1.g +t1.b)/3));
			}
		}
		
		temp.Apply();
		return temp;
	}

	/// <summary>
	/// Weights all nine pixels by 1 and divides by 9, so each output is the plain mean of its 3x3
	/// window.
	/// </summary>
	public static Texture2D SetBoxBlur(Texture2D t)
	{
        Matrix3x3 m = new Matrix3x3(3);
		m.SetAll (1);
		m.Factor = 9f;
		m.Offset = 0;

		return Convolution3 (t, m);
	}

	/// <summary>
	/// Same all-ones kernel, with the caller's divisor and the offset added on the 0..255 scale.
	/// </summary>
	public static Texture2D SetBoxBlur(Texture2D t, int factor, int offset)
	{
		Matrix3x3 m = new Matrix3x3(3);
		m.SetAll (1);
		m.Factor = factor;
		m.Offset = offset;		

		return Convolution3 (t, m);
	}

	/// <summary>
	/// Inverts each colour channel as 1 minus its value; alpha becomes 1.
	/// </summary>
	public static Texture2D SetNegative(Texture2D t)
	{
		Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
		Color[] tColors = t.GetPixels ();

		for (int i = 0; i < tColors.Length; i++) 
		{
			Color c = tColors[i];
			tColors[i] = new Color(1 - c.r, 1 - c.g, 1 - c.b);
		}

		temp.SetPixels (tColors);
		temp.Apply ();
		return temp;
	}

	public static Texture2D SetColorize(Texture2D t, bool increase)
	{
		Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
		Color[] tColors = t.GetPixels ();
		// One random amount is drawn for the whole image, so every pixel's channels shift by the
		// same value in [0, 0.5].
		float value = Random.Range (0.0f, 0.5f);

		for (int i = 0; i < tColors.Length; i++) 
		{
			if(increase)
				tColors[i] = new Color(tColors[i].r + value, tColors[i].g + value, tColors[i].b + value);
			else
				tColors[i] = new Color(tColors[i].r - value, tColors[i].g - value, tColors[i].b - value);
		}

		temp.SetPixels (tColors);
		temp.Apply ();
		return temp;
	}

	/// <summary>
	/// Shifts each channel by the given amount divided by 256, so 128 moves it by 0.5; increase
	/// chooses between adding and subtracting.
	/// </summary>
	public static Texture2D SetColorize(Texture2D t, int r, int g, int b, bool increase)
	{
		Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
		Color[] tColors = t.GetPixels ();
		
		for (int i = 0; i < tColors.Length; i++) 
		{
			if(increase)
				tColors[i] = new Color(tColors[i].r + (r/256f), tColors[i].g + (g/256f), tColors[i].b + (b/256f));
			else
				tColors[i] = new Color(tColors[i].r - (r/256f), tColors[i].g - (g/256f), tColors[i].b - (b/256f));
		}
		
		temp.SetPixels (tColors);
		temp.Apply ();
		return temp;
	}

	/// <summary>
	/// Shifts each channel by the given amount on the 0..1 scale; increase chooses between adding
	/// and subtracting.
	/// </summary>
	public static Texture2D SetColorize(Texture2D t, float r, float g, float b, bool increase)
	{
		Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
		Color[] tColors = t.GetPixels ();
		
		for (int i = 0; i < tColors.Length; i++) 
		{
			if(increase)
				tColors[i] = new Color(tColors[i].r + r, tColors[i].g + g, tColors[i].b + b);
			else
				tColors[i] = new Color(tColors[i].r - r, tColors[i].g - g, tColors[i].b - b);
		}
		
		temp.SetPixels (tColors);
		temp.Apply ();
		return temp;
	}

	public static Texture2D SetContrast(Texture2D t, float amount)
	{
		//Contrast is changed by changing the RGB values of the pixel, 
		
		float a;
		float r;
		float g;
		float b;
		Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
		// The multiplier is 1 over amount squared, so amount 2 gives 0.25 and pulls channels
		// toward 0.5, while amount 0.5 gives 4 and pushes them away.
		amount = amount*amount;
		amount = 1f / amount;
		Color tempColor;
		
		Color[] tColors = t.GetPixels ();
		for (int i = 0; i < tColors.Length; i++) 
		{
			tempColor = tColors[i];
			a = tempColor.a;
			
			// Each channel is centred on 0.5, scaled, recentred, reduced by 1%, then clamped; with
			// amount 2, red 1.0 becomes about 0.619.
			r = tempColor.r / (1.0f - 0.0001f);
			r -= 0.5f;
			r *= amount;
			r += 0.5f;
			r = r * 0.99f;
			if (r > 1)
				r = 1;
			else if (r < 0)
				r = 0;
			
			
			g = tempColor.g / (1.0f - 0.0001f); 
			g -= 0.5f;
			g *= amount;
			g += 0.5f;
			g = g * 0.99f;
			if (g > 1)
				g = 1;
			else if (g < 0)
				g = 0;
			
			
			b = tempColor.b / (1.0f - 0.0001f); 
			b -= 0.5f;
			b *= amount;
			b += 0.5f;
			b = b * 0.99f;
			if (b > 1)
				b = 1;
			else if (b < 0)
				b = 0;
			
			
			tColors[i] = new Color(r, g, b, a);
		}
		temp.SetPixels (tColors);
		temp.Apply ();
		return temp;
	}

	/// <summary>
	/// Snaps each channel on a 0..256 scale down to a multiple of offset, after adding offset/2 so
	/// values round to the nearest step, and subtracts 1.
	/// </summary>
	public static Texture2D SetDecreaseColourDepth(Texture2D t, float offset)
	{
		float a;
		float r;
		float g;
		float b;
		Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
		Color tempColor;
		
		Color[] tColors = t.GetPixels ();
		for (int i = 0; i < tColors.Length; i++) 
		{
			tempColor = tColors[i];
			// Alpha is scaled by 256 here and divided back below, so it passes through unchanged.
			a = tempColor.a * 256;
			
			// For example red 0.5 with offset 32: 128 + 16 = 144, 144 % 32 = 16, so r = 127,
			// written as 127/256.
			r = (tempColor.r * 256) + offset / 2;
			r = r - (r % offset) - 1;
			if (r < 0)
				r = 0;
			
			
			
			g = (tempColor.g * 256) + offset / 2; 
			g = g - (g % offset) - 1;
			if (g < 0)
				g = 0;
			
			
			b = (tempColor.b * 256) + offset / 2; 
			b = b - (b % offset) - 1;
			if (b < 0)
				b = 0;
			
			
			tColors[i] = new Color(r/256, g/256, b/256, a/256);
		}
		temp.SetPixels (tColors);
		temp.Apply ();
		return temp;
	}

	/// <summary>
	/// The weights below replace every -1 set by SetAll; they sum to 0, so flat areas come out at
	/// the offset 127 (about mid grey) and only intensity changes show.
	/// </summary>
	public static Texture2D SetEmboss(Texture2D t)
	{
        Matrix3x3 m = new Matrix3x3(3);
		m.SetAll (-1);
		m.matrix [0, 0] = 0;
		m.matrix [1, 0] = 1;
		m.matrix [2, 0] = 0;
		m.matrix [0, 1] = 1;
		m.matrix [1, 1] = -4;
		m.matrix [2, 1] = 1;		
		m.matrix [0, 2] = 0;
		m.matrix [1, 2] = 1;
		m.matrix [2, 2] = 0;
		m.Factor = 4f;
		m.Offset = 127;

		return Convolution3 (t, m);
	}

	/// <summary>
	/// Centre 9 against eight -1 neighbours sums to 1; a flat 0.5 area gives 128/4 + 127 = 159,
	/// written as 159/256.
	/// </summary>
	public static Texture2D SetEmboss2(Texture2D t)
	{
        Matrix3x3 m = new Matrix3x3(3);
		m.SetAll (-1);
		m.matrix [1, 1] = 9;		
		m.Factor = 4f;
		m.Offset = 127;		
		
		return Convolution3 (t, m);
	}

	/// <summary>
	/// Cross-shaped Laplacian kernel whose weights sum to 0, so with offset 0 flat areas turn black
	/// and edges light up.
	/// </summary>
	public static Texture2D SetEdgeDetection(Texture2D t)
	{
        Matrix3x3 m = new Matrix3x3(3);
		m.SetAll (0);
		m.matrix [0, 0] = 0;
		m.matrix [1, 0] = 1;
		m.matrix [2, 0] = 0;
		m.matrix [0, 1] = 1;
		m.matrix [1, 1] = -4;
		m.matrix [2, 1] = 1;		
		m.matrix [0, 2] = 0;
		m.matrix [1, 2] = 1;
		m.matrix [2, 2] = 0;
		m.Factor = 4f;
		m.Offset = 0;
		
		return Convolution3 (t, m);
	}

	/// <summary>
	/// Same cross-shaped kernel with the caller's divisor and added offset.
	/// </summary>
	public static Texture2D SetEdgeDetection(Texture2D t, int factor, int offset)
	{
        Matrix3x3 m = new Matrix3x3(3);
		m.SetAll (0);
		m.matrix [0, 0] = 0;
		m.matrix [1, 0] = 1;
		m.matrix [2, 0] = 0;
		m.matrix [0, 1] = 1;
		m.matrix [1, 1] = -4;
		m.matrix [2, 1] = 1;		
		m.matrix [0, 2] = 0;
		m.matrix [1, 2] = 1;
		m.matrix [2, 2] = 0;
		m.Factor = factor;
		m.Offset = offset;
		
		return Convolution3 (t, m);
	}

	/// <summary>
	/// Only the centre and its left neighbour carry weight, giving (centre minus left) times 256 /
	/// 4, so flat areas turn black.
	/// </summary>
	public static Texture2D SetEdgeEnhance(Texture2D t)
	{
        Matrix3x3 m = new Matrix3x3(3);
		m.SetAll (0);
		m.matrix [0, 1] = -1;
		m.matrix [1, 1] = 1;
		m.Factor = 4f;
		m.Offset = 0;
		
		return Convolution3 (t, m);
	}

	/// <summary>
	/// Same centre-minus-left kernel as SetEdgeEnhance but undivided.
	/// </summary>
	public static Texture2D SetNoise2(Texture2D t)
	{
        Matrix3x3 m = new Matrix3x3(3);
		m.SetAll (0);
		m.matrix [0, 1] = -1;
		m.matrix [1, 1] = 1;
		m.Factor = 1;
		m.Offset = 0;
		
		return Convolution3 (t, m);
	}

	public static Texture2D SetNoise(Texture2D t, float amount)
	{
		float a;
		float r;
		float g;
		float b;
		Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
		Color tempColor;
		
		Color[] tColors = t.GetPixels ();

		
        for (int i = 0; i < tColors.Length; i++)
		{
			tempColor = tColors[i];
			a = tempColor.a;
			
			// Each channel of each pixel gets its own random shift in [-amount, amount]; alpha is
			// kept.
			r = tempColor.r + Random.Range(-amount, amount);
			g = tempColor.g + Random.Range(-amount, amount);
			b = tempColor.b + Random.Range(-amount, amount);
			
			if (r > 255)
				r = 255;
			else if (r < 0)
				r = 0;
			
			if (g > 255)
				g = 255;
			else if (g < 0)
				g = 0;
			
			if (b > 255)
				b = 255;
			else if (b < 0)
				b = 0;
			
			
			tColors[i] = new Color(r, g, b, a);
		}
		temp.SetPixels (tColors);
		temp.Apply ();
		return temp;
	}

	/// <summary>
	/// Cycles the channels so red takes green, green takes blue and blue takes the old red; for
	/// example (1, 0, 0) becomes (0, 0, 1).
	/// </summary>
	public static Texture2D SetRotateChannels(Texture2D t)
	{
		Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
		Color[] tColors = t.GetPixels ();
		float tempR;
		
		for(int i = 0; i < tColors.Length; i ++)
		{
			tempR = tColors [i].r;
			// Color is a struct, so these assignments change the array element in place.
			tColors [i].r = tColors [i].g;
			tColors [i].g = tColors [i].b;
			tColors [i].b = tempR; 
		}
		
		temp.SetPixels (tColors);
		temp.Apply ();
		return temp;
	}

	public static Texture2D SetSharpen(Texture2D t, float amount)
	{
        Matrix3x3 m = new Matrix3x3(3);
		m.SetAll (1);
		m.matrix [0, 0] = 0;
		m.matrix [1, 0] = -2;
		m.matrix [2, 0] = 0;
		m.matrix [0, 1] = -2;
		m.matrix [1, 1] = amount;
		m.matrix [2, 1] = -2;		
		m.matrix [0, 2] = 0;
		m.matrix [1, 2] = -2;
		m.matrix [2, 2] = 0;
		// Weights sum to amount - 8 (four -2 edges, zero corners), and dividing by that sum leaves
		// flat areas unchanged.
		m.Factor = amount - 8;
		

		return Convolution3 (t, m);
	}

	/// <summary>
	/// Weights are amount at the centre, amount/2 on the edges and amount/4 in the corners.
	/// </summary>
	public static Texture2D SetGaussianBlur(Texture2D t, float amount)
	{
        Matrix3x3 m = new Matrix3x3(3);
		m.SetAll (1);
		m.matrix [0, 0] = amount / 4;
		m.matrix [1, 0] = amount / 2;
		m.matrix [2, 0] = amount / 4;
		m.matrix [0, 1] = amount / 2;
		m.matrix [1, 1] = amount;
		m.matrix [2, 1] = amount / 2;		
		m.matrix [0, 2] = amount / 4;
		m.matrix [1, 2] = amount / 2;
		m.matrix [2, 2] = amount / 4;
		// The nine weights sum to amount x (1 + 2 + 1) = amount x 4, so this divisor makes flat
		// areas unchanged.
		m.Factor = amount * 4;
		
		
		return Convolution3 (t, m);
	}

	/// <summary>
	/// Uses the same weight for all nine pixels with the given divisor; offsets above 127 are
	/// capped at 127.
	/// </summary>
	public static Texture2D SetMatrix3(Texture2D t, float value, int factor, int offset)
	{
        Matrix3x3 m = new Matrix3x3(3);
		m.SetAll (value);
		m.Factor = factor;
		if(offset > 127)
			offset = 127;
		m.Offset = offset;
		
		
		return Convolution3 (t, m);
	}

	/// <summary>
	/// Keeps only blue, zeroing red and green; alpha becomes 1.
	/// </summary>
	public static Texture2D SetOnlyBlue(Texture2D t)
	{
		Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
		Color[] tColors = t.GetPixels ();
		
		for(int i = 0; i < tColors.Length; i++)
		{
			tColors[i] = new Color(0, 0, tColors[i].b);
		}
		
		temp.SetPixels (tColors);
		temp.Apply ();
		return temp;
	}

	/// <summary>
	/// Keeps only green, zeroing red and blue; alpha becomes 1.
	/// </summary>
	public static Texture2D SetOnlyGreen(Texture2D t)
	{
		Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
		Color[] tColors = t.GetPixels ();
		
		for(int i = 0; i < tColors.Length; i++)
		{
			tColors[i] = new Color(0, tColors[i].g, 0);
		}
		
		temp.SetPixels (tColors);
		temp.Apply ();
		return temp;
	}

	/// <summary>
	/// Keeps only red, zeroing green and blue; alpha becomes 1.
	/// </summary>
	public static Texture2D SetOnlyRed(Texture2D t)
	{
		Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
		Color[] tColors = t.GetPixels ();
		
		for(int i = 0; i < tColors.Length; i++)
		{
			tColors[i] = new Color(tColors[i].r, 0, 0);
		}
		
		temp.SetPixels (tColors);
		temp.Apply ();
		return temp;
	}

	public static Texture2D SetThreshold(Texture2D t, int size)
	{
		Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
		Color[] tColors = t.GetPixels ();
		
		for(int i = 0; i < tColors.Length; i ++)
		{
			// Averages R, G and B on a 0..255 scale, the brightness being compared with size.
			int brightness = (int)((tColors[i].r * 255) + (tColors[i].g * 255) + (tColors[i].b * 255))/3;
			// For example grey 0.5 gives (int)382.5 / 3 = 127, which is below a size of 128, so
			// the pixel turns black.
			if(brightness < size)
				tColors[i] = Color.black;
			else
				tColors[i] = Color.white;
		}
		
		temp.SetPixels (tColors);
		temp.Apply ();
		return temp;
	}

	/// <summary>
	/// Adds the same amount to each channel and clamps to the 0..1 range; alpha is kept.
	/// </summary>
	public static Texture2D SetBrightness(Texture2D t, float brightness)
	{
		Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
		Color[] tColors = t.GetPixels ();
		
		float r;
		float g;
		float b;
		Color tempColor;

        for (int i = 0; i < tColors.Length; i++)
		{
			tempColor = tColors[i];
			r = tempColor.r + brightness;
			g = tempColor.g + brightness;
			b = tempColor.b + brightness;
			
			// Results below 0 become 0.01 rather than 0.
			if(r < 0f)
				r = 0.01f;
			if(r > 1f)
				r = 1f;
			
			if(g < 0f)
				g = 0.01f;
			if(g > 1f)
				g = 1f;
			
			if(b < 0f)
				b = 0.01f;
			if(b > 1f)
				b = 1f;

			tColors[i] = new Color(r, g, b, tempColor.a);
		}
		
		temp.SetPixels (tColors);
		temp.Apply ();
		return temp;
	}

	/// <summary>
	/// Builds one 256-entry lookup table per channel from its gamma, then maps each channel through
	/// its table; alpha is kept.
	/// </summary>
	public static Texture2D SetGamma(Texture2D t, double red, double green, double blue)
	{
		Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);
		byte[] redGamma = NewGammaArray(red);
		byte[] greenGamma = NewGammaArray(green);
		byte[] blueGamma = NewGammaArray(blue);
		Color[] tColors = t.GetPixels();

        for (int i = 0; i < tColors.Length; i++)
		{
			Color c = tColors[i];
			// Channel values above 1 give an index past 255.
			tColors[i] = new Color(redGamma[(int)(c.r * 255)] / 255f, greenGamma[(int)(c.g * 255)] / 255f, blueGamma[(int)(c.b * 255)] / 255f, c.a);
		}

		temp.SetPixels (tColors);
		temp.Apply ();
		return temp;
	}

    /// <summary>
    /// Entry i is 255 x (i/255)^(1/color), rounded and capped at 255; a color of 1 gives the
    /// identity table.
    /// </summary>
    private static byte[] NewGammaArray(double color)
    {
        byte[] gammaArray = new byte[256];

        for (int i = 0; i < 256; ++i)
        {
            // For example color 2 and i = 64: (64/255)^0.5 is about 0.501, times 255 is 127.75,
            // plus 0.5 truncates to 128.
            gammaArray[i] = (byte)System.Math.Min(255, (int)((255.0 * System.Math.Pow(i / 255.0, 1.0 / color)) + 0.5));
        }


        return gammaArray;
    }

	/// <summary>
	/// Applies a 3x3 kernel to every pixel: each channel is scaled to 0..256, weighted, summed,
	/// divided by m.Factor, shifted by m.Offset, clamped to 0..255 and scaled back.
	/// </summary>
	public static Texture2D Convolution3(Texture2D t, Matrix3x3 m)
	{
		float a;
		float r;
		float g;
		float b;
		Color[,] colorMatrix = new Color[3,3];
		Texture2D temp = new Texture2D(t.width, t.height, TextureFormat.ARGB32, true);


		// The 3x3 window is centred on the pixel; at the edges GetPixel reads past the texture
		// and follows the texture's wrap mode.
		for(int x = 0; x < t.width; x++)
		{
			for(int y = 0; y < t.height; y++)
			{
				// colorMatrix[i, j] holds the pixel at (x + i - 1, y + j - 1), so m.matrix uses
				// the same layout: the first index is the x offset, the second the y offset.
				colorMatrix[0,0] = t.GetPixel(x-1,y-1);
				colorMatrix[0,1] = t.GetPixel(x-1,y);
				colorMatrix[0,2] = t.GetPixel(x-1,y+1);
				
				colorMatrix[1,0] = t.GetPixel(x,y-1);
				colorMatrix[1,1] = t.GetPixel(x,y);
				colorMatrix[1,2] = t.GetPixel(x,y+1);
				
				colorMatrix[2,0] = t.GetPixel(x+1,y-1);
				colorMatrix[2,1] = t.GetPixel(x+1,y);
				colorMatrix[2,2] = t.GetPixel(x+1,y+1);
				
				// Alpha comes from the window centre.
				a = colorMatrix[1,1].a;
				// For the all-ones box blur over a flat 0.5 area: 9 x 128 x 1 = 1152, divided by 9
				// gives 128, offset 0, so r = 128 and the output is 0.5.
				r = ((((colorMatrix[0,0].r * 256 * m.matrix[0, 0]) + 
				      (colorMatrix[1,0].r * 256 * m.matrix[1, 0]) + 
				      (colorMatrix[2,0].r * 256 * m.matrix[2, 0]) + 
				      (colorMatrix[0,1].r * 256 * m.matrix[0, 1]) + 
				      (colorMatrix[1,1].r * 256 * m.matrix[1, 1]) + 
				      (colorMatrix[2,1].r * 256 * m.matrix[2, 1]) + 
				      (colorMatrix[0,2].r * 256 * m.matrix[0, 2]) + 
				      (colorMatrix[1,2].r * 256 * m.matrix[1, 2]) + 
				      (colorMatrix[2,2].r * 256 * m.matrix[2, 2])) / m.Factor)
				    + m.Offset);
				if(r < 0)
                  	r = 0;
				else if (r > 255)
					r = 255;
				
				g = ((((colorMatrix[0,0].g * 256 * m.matrix[0, 0]) + 
				      (colorMatrix[1,0].g * 256 * m.matrix[1, 0]) + 
				      (colorMatrix[2,0].g * 256 * m.matrix[2, 0]) + 
				      (colorMatrix[0,1].g * 256 * m.matrix[0, 1]) + 
				      (colorMatrix[1,1].g * 256 * m.matrix[1, 1]) + 
				      (colorMatrix[2,1].g * 256 * m.matrix[2, 1]) + 
				      (colorMatrix[0,2].g * 256 * m.matrix[0, 2]) + 
				      (colorMatrix[1,2].g * 256 * m.matrix[1, 2]) + 
				      (colorMatrix[2,2].g * 256 * m.matrix[2, 2])) / m.Factor)
				    + m.Offset);
				if(g < 0)
					g = 0;
				else if (g > 255)
					g = 255;
				
				b = ((((colorMatrix[0,0].b * 256 * m.matrix[0, 0]) + 
				      (colorMatrix[1,0].b * 256 * m.matrix[1, 0]) + 
				      (colorMatrix[2,0].b * 256 * m.matrix[2, 0]) + 
				      (colorMatrix[0,1].b * 256 * m.matrix[0, 1]) + 
				      (colorMatrix[1,1].b * 256 * m.matrix[1, 1]) + 
				      (colorMatrix[2,1].b * 256 * m.matrix[2, 1]) + 
				      (colorMatrix[0,2].b * 256 * m.matrix[0, 2]) + 
				      (colorMatrix[1,2].b * 256 * m.matrix[1, 2]) + 
				      (colorMatrix[2,2].b * 256 * m.matrix[2, 2])) / m.Factor)
				    + m.Offset);
				if(b < 0)
					b = 0;
				else if (b > 255)
					b = 255;			
				
				// Dividing by 256 reverses the scaling applied to the weighted sums.
				temp.SetPixel(x, y, new Color(r/256, g/256, b/256, a));
			}
		}
		
		temp.Apply ();
		return temp;
	}
	
	/// <summary>
	/// Writes the exception and each of its main properties to the Unity console as separate log
	/// entries.
	/// </summary>
	public static void ExceptionDetails(System.Exception e)
	{
		Debug.Log("-----ExceptionDetails-----");
		Debug.Log(e.ToString() );
		Debug.Log("InnerException: " + e.InnerException);
		Debug.Log("Message: " + e.Message);
		Debug.Log("Source: " + e.Source);
		Debug.Log("StackTrace: " + e.StackTrace);
		Debug.Log("TargetSite: " + e.TargetSite);
		Debug.Log("--------------------------");
	}

	/// <summary>
	/// Returns count textures: element 0 is the input texture itself, and each later element is a
	/// box blur of the one before it.
	/// </summary>
	public static Texture2D[] SetBlur(Texture2D t, int size, int count)
	{

		Texture2D[] retArray = new Texture2D[count];
		int width = t.width;
		int height = t.height;
		int sizeOfColors = width * height;

		Color[] cSrc = t.GetPixels ();
		Color[] cSrcTemp = new Color[sizeOfColors];
		
		Color[] cDst = new Color[sizeOfColors];
		
		System.Array.Copy (cSrc, cSrcTemp, sizeOfColors);
		
		retArray[0] = t;
		for (int loop = 1; loop < count; ++loop) {
			blurSingle (size, width, height, cSrcTemp, cDst);
			// Unlike the other filters, these results are created without mipmaps.
			Texture2D texFiltered = new Texture2D (width, height, TextureFormat.ARGB32, false);
			texFiltered.SetPixels (cDst);
			texFiltered.Apply ();
			
			retArray[loop] = texFiltered;
			// The buffer just written becomes the source for the next pass, and the old source is
			// reused as the next destination.
			Swap (ref cSrcTemp, ref cDst);
		}
		
		return retArray;
	}
	
	/// <summary>
	/// Sets each destination pixel, alpha included, to the mean of the square of side 2 x size + 1
	/// centred on it; both arrays hold width x height colours row by row, index y x width + x.
	/// </summary>
	public static void blurSingle(int size, int width, int height, Color[] colorsrc, Color[] colordst) {
		for (int y = 0; y < height; ++y) {
			int tindex = y * width;				
			for (int x = 0; x < width; ++x) {
				float redSum = 0.0f;
				float greenSum = 0.0f;
				float blueSum = 0.0f;
				float alphaSum = 0.0f;
				float sumsNum = 0.0f;
				
				// Rows and columns outside the texture are skipped and not counted, so edge pixels
				// average fewer samples; with size 1 the corner (0, 0) averages 4 pixels.
				for (int v = Mathf.Min(y + size, height - 1), dy = y - size; dy <= v; ++dy) {
					if (0 <= dy) {				
						int ny = dy * width;						
						for (int u = Mathf.Min(x + size, width - 1), dx = x - size; dx <= u; ++dx) {
							if (0 <= dx) {								
								Color tcolor = colorsrc[ny + dx];
								
								redSum		+= tcolor.r;
								greenSum	+= tcolor.g;
								blueSum		+= tcolor.b;
								alphaSum 	+= tcolor.a;
								sumsNum++;
							}
						}
					}
				}
				redSum /= sumsNum;
				greenSum /= sumsNum;
				blueSum /= sumsNum;
				alphaSum /= sumsNum;
				 
				colordst[tindex + x] = new Color(redSum, greenSum, blueSum, alphaSum);
			}
		}
	}
	
	/// <summary>
	/// Exchanges the two variables, used to swap the blur buffers between passes.
	/// </summary>
	public static void Swap<T> (ref T lhs, ref T rhs) {
		T temp; 
		temp 	= lhs; 
		lhs 	= rhs; 
		rhs 	= temp;
	}


}
