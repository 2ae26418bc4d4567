/// <summary>
/// 読み込みTips
/// </summary>
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Table;

/// <summary>
/// On each enable, picks one tip at random from the tips table, shows its image and message, sizes
/// the background sprite to hold both, and places the image above the message.
/// </summary>
public class TipsController : MonoBehaviour
{
	protected const string TipsImagePath = "Tips/";
	/// <summary>
	/// Starting height of the background before the scaled image height and the label height are
	/// added to it.
	/// </summary>
	protected const int BaseHeightMargin = 70;
	/// <summary>
	/// Every image is scaled to this width, and its height is scaled by the same factor.
	/// </summary>
	protected const int ImageWitdh = 460;
	protected const int HeightPadding = 30;

	public UISprite baseSprite;
	public UITexture imageTexture;
	public UILabel messageLabel;

	void OnEnable ()
	{
        int tmpHeight = BaseHeightMargin;
        Table.TipsList[] table = Table.TableManager.GetTipsList();

        // 表示するものがあるTipsのリスト化
        List<Table.TipsList> tipsList = new List<TipsList>();
        foreach ( var tips in table )
        {
            // A tip is dropped only when both its message and its image name equal the empty
            // string.
            if ( tips.Message != string.Empty || tips.Image != string.Empty )
            {
                tipsList.Add(tips);
            }
        }

        // Random.Range with int bounds excludes the maximum, so any index from 0 to Count-1 can be
        // chosen; at least one tip with content is needed, since an empty list gives index 0 on an
        // empty list.
        Table.TipsList t = tipsList[UnityEngine.Random.Range(0, tipsList.Count)];

        Texture t2 = AssetLoader.Load<Texture>(TipsImagePath + t.Image);

		if ( t2 != null ) {
			imageTexture.gameObject.SetActive(true);

			string tempStr = t.ImgSize;
			int tempWidth = 0;
            int tempHeight2 = 0;
			// ImgSize is read as "WIDTHxHEIGHT". For example, "920x400" gives a scale of 460/920 =
			// 0.5 and a shown height of 200. When ImgSize is empty, the texture's own size is
			// used.
			if ( tempStr != null && tempStr != string.Empty ) {
				string[] temparray = t.ImgSize.Split ("x".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
				if ( temparray.Length >= 2 ) {
					tempWidth = int.Parse (temparray [0]);
                    tempHeight2 = int.Parse(temparray [1]);
				}
			}else {
                tempWidth = t2.width;
                tempHeight2 = t2.height;
			}

            float scalef = (float)ImageWitdh / (float)tempWidth;

            int tempHeight3 = (int) ((float)tempHeight2 * scalef);

			imageTexture.mainTexture = t2;
			imageTexture.height = tempHeight3;
            tmpHeight += tempHeight3;
		} else {
			imageTexture.gameObject.SetActive(false);
		}

        string tempMsg = t.Message;
        // Each '/' in the message becomes a line break.
        tempMsg = tempMsg.Replace("/", "\r\n");
		messageLabel.text = tempMsg;
		// The label height is read after the text is assigned, so it covers the wrapped message.
		tmpHeight += messageLabel.height;

		baseSprite.height = tmpHeight;

        // Integer halves of the total height: with 70 + 200 + 100 = 370, the image sits at y = 185
        // - 30 = 155 and the label at y = -155.
        imageTexture.transform.localPosition = new Vector3(0, tmpHeight/2 - HeightPadding, 0);
        messageLabel.transform.localPosition = new Vector3(0, -tmpHeight/2 + HeightPadding, 0);
	}
}
