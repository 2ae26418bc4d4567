/*
 * Reads the run-length mask text in maskTextFile through MaskDataConverter on the first GetSize or
 * GetMask call, then keeps both the colour grid and its width and height for later calls.
 */
using UnityEngine;
using Common;

public class MaskDataAsset : ScriptableObject {

    public TextAsset maskTextFile;

    protected Vector2 maskSize;
    protected Color32[,] maskData;

    public Vector2 GetSize()
    {
        if (maskData == null)
        {
            ReadMaskData();
        }
        return maskSize;
    }

    public Color32[,] GetMask()
    {
        if (maskData == null)
        {
            ReadMaskData();
        }
        return maskData;
    }

    protected void ReadMaskData()
    {
        maskData = MaskDataConverter.Conv2Data(maskTextFile.text);

        maskSize.x = maskData.GetLength(0);
        maskSize.y = maskData.GetLength(1);
    }
}
