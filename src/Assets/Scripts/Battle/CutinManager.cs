/*
 * Picks a character cut-in sprite from the first two "/" segments of a path and hides its own
 * object when no sprite loads.
 */
using UnityEngine;

namespace Battle{
public class CutinManager : MonoBehaviour {
	public SpriteRenderer CutinChara;

	protected string CharaDir	= "Character/{0}/Cutin/{1}";

	public void Init( string path ){
		if( CutinChara != null){
			// "a/b/c" gives "Character/a/Cutin/b", to which GetIcon adds ".png"; a path with fewer
			// than two segments leaves everything unchanged.
			string[] split = path.Split("/".ToCharArray (),System.StringSplitOptions.RemoveEmptyEntries );
			if(split.Length >= 2 ){
				Sprite resourcePath = CutinIconCache.GetIcon(string.Format(CharaDir , split[0] , split[1]));
				if(resourcePath != null ){
					CutinChara.sprite = resourcePath;
				}else{
					this.gameObject.SetActive(false);
				}
			}
		}
	}

}
}
