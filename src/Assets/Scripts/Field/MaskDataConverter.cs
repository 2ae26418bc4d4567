/*
 * Converts a mask image to and from a compact text format: a "Size:w,h" line followed by R, G and
 * B lines, each a comma-separated run-length list of value:count pairs in pixel order. Conv2Str
 * reads pixels with GetPixels32 and uses AddElement to close each run. Conv2Data parses the text
 * back into a Color32 grid indexed [x, y] and expands each channel line with GetElement. Alpha is
 * not stored, so parsed pixels keep alpha 0.
 */
using UnityEngine;
using Common;
public class MaskDataConverter
{
    public static string Conv2Str(Texture2D mask)
    {
        var text = string.Empty;
        text += string.Format("Size:{0},{1}", mask.width, mask.height) + System.Environment.NewLine;

        var list = mask.GetPixels32();

        int rNum = -1;
        int gNum = -1;
        int bNum = -1;
        int rNumC = 0;
        int gNumC = 0;
        int bNumC = 0;

        string rStr = string.Empty;
        string gStr = string.Empty;
        string bStr = string.Empty;

        foreach (var color in list)
        {
            AddElement(ref rStr, ref rNumC, ref rNum, color.r);
            AddElement(ref gStr, ref gNumC, ref gNum, color.g);
            AddElement(ref bStr, ref bNumC, ref bNum, color.b);
        }
        // Passing -1, which no byte value can equal, forces the last pending run of each channel
        // to be written out.
        AddElement(ref rStr, ref rNumC, ref rNum, -1);
        AddElement(ref gStr, ref gNumC, ref gNum, -1);
        AddElement(ref bStr, ref bNumC, ref bNum, -1);

        text += "R:" + rStr + System.Environment.NewLine;
        text += "G:" + gStr + System.Environment.NewLine;
        text += "B:" + bStr + System.Environment.NewLine;

        return text;
    }

    /// <summary>
    /// A change of value writes the finished run as "value:count", and a new run starts from the
    /// incoming value. Example for reds 5,5,7: the first 5 writes nothing because currentElem is
    /// still -1; the second 5 raises count to 2; 7 writes "5:2"; the closing -1 writes "7:1",
    /// giving "5:2,7:1".
    /// </summary>
    protected static void AddElement(ref string text, ref int count, ref int currentElem, int nextElem)
    {
        if (currentElem != nextElem)
        {
            if (currentElem != -1)
            {
                if (text != string.Empty) { text += ","; }
                text += string.Format("{0}:{1}", currentElem, count);
            }
            currentElem = nextElem;
            count = 0;
        }
        count++;
    }

    public static Color32[,] Conv2Data(string text)
    {
        // ==はじめに　xとyの長さを確定する=============
        Color32[,] maskData = null;
        // Splitting on both CR and LF and dropping empty entries accepts either line ending and
        // ignores blank lines.
        string[] lines = text.Split("\r\n".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);

        Vector2 maskSize;
        if (lines[0].StartsWith("Size:"))
        {
            var elem = lines[0].Split(":,\r\n".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
            maskSize = new Vector2(float.Parse(elem[1]), float.Parse(elem[2]));
            maskData = new Color32[(int)maskSize.x, (int)maskSize.y];
        }
        else
        {
            // フォーマットがおかしいケース
            return null;
        }

        byte[] elementsR = new byte[(int)maskSize.x * (int)maskSize.y];
        byte[] elementsG = new byte[(int)maskSize.x * (int)maskSize.y];
        byte[] elementsB = new byte[(int)maskSize.x * (int)maskSize.y];

        // A channel line with the wrong prefix is skipped, so that channel stays 0 for every
        // pixel.
        if (lines[1].StartsWith("R:"))
        {
            GetElement(lines[1].Substring(2), ref elementsR);
        }
        if (lines[2].StartsWith("G:"))
        {
            GetElement(lines[2].Substring(2), ref elementsG);
        }
        if (lines[3].StartsWith("B:"))
        {
            GetElement(lines[3].Substring(2), ref elementsB);
        }

        for (int y = 0; y < maskSize.y; ++y)
        {
            for (int x = 0; x < maskSize.x; ++x)
            {
                // The flat index is x + y * width. With width 4, pixel (1,2) reads element 9,
                // which matches the order in which Conv2Str wrote the pixels.
                maskData[x, y].r = elementsR[x + y * (int)maskSize.x];
                maskData[x, y].g = elementsG[x + y * (int)maskSize.x];
                maskData[x, y].b = elementsB[x + y * (int)maskSize.x];
                if (x + y * (int)maskSize.x == 141382)
                {
                    // 衝突のあった座標を視認する
                    Common.Debug.Log(maskData);
                }
            }
        }

        return maskData;
    }

    /// <summary>
    /// Runs are written one after another from index 0. A run total shorter than the array leaves
    /// the remaining entries 0, and a longer total throws IndexOutOfRangeException.
    /// </summary>
    protected static void GetElement(string line, ref byte[] data)
    {
        int cnt = 0;
        // R,G等で違う装飾記号パースは毎回されなければいけない
        string[] rs = line.Split(",\r\n".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
        foreach (var r in rs)
        {
            var split = r.Split(":".ToCharArray());
            var num = int.Parse(split[0]);
            var count = int.Parse(split[1]);
            while (count-- > 0)
            {
                data[cnt++] = (byte)num;
            }
        }
    }
}
