using System.Text;

namespace Util
{
    /// <summary>
    /// 入力された検索ID (招待コード) をサーバーの形にそろえる:
    /// 全角英数字を半角に、空白と招待画面の「」を除く
    /// </summary>
    public static class SearchID
    {
        public static string Normalize(string id)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in id)
            {
                char h = c;
                if ('！' <= c && c <= '～')
                {
                    h = (char)(c - '！' + '!');
                }
                if (char.IsWhiteSpace(h) || h == '「' || h == '」')
                {
                    continue;
                }
                sb.Append(h);
            }
            return sb.ToString();
        }
    }
}
