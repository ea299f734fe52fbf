/// <summary>
/// Holds kernel weights, the divisor Factor and added Offset that Convolution3 applies; SetAll
/// fills msize rows and columns.
/// </summary>
public class Matrix3x3 {

	public float[,] matrix;
    public int msize = 3;
	public float Factor = 1;
	public float Offset = 1;

	public Matrix3x3(int size)
	{
        msize = 3;
		matrix = new float[size,size];
	}

	public void SetAll(float value)
	{
		for (int i = 0; i < msize; i++) {
			for(int j = 0; j < msize; j++)
			{
                matrix[i, j] = value;
			}
		}
	}
}
