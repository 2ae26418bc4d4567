using System.Reflection;
using System.Collections.Generic;


namespace Data
{
    /// <summary>
    /// アプリを束ねる基底クラス(必ず継承してください)
    /// </summary>
    public abstract class AwsObjectBase
	{
        /// <summary>親</summary>
        protected AwsObjectBase parent = null;

        /// <summary>親オブジェクトが参照するプロパティー情報</summary>
		protected PropertyInfo parentPropertyInfo = null;

        /// <summary>
        /// 指定した名前の子オブジェクトを取得する.
        /// </summary>
        /// <returns>The child object.</returns>
        /// <param name="childName">Child name.</param>
        public abstract AwsObjectBase GetChildObject(string childName);

        /// <summary>
        /// 配列に登録されている子オブジェクトのクラスを取得する.
        /// </summary>
        /// <returns>The array object.</returns>
        /// <param name="childName">Child name.</param>
        public abstract AwsObjectBase GetArrayObject(string childName);

        /// <summary>
        /// 子オブジェクトを格納する
        /// </summary>
        /// <param name="child">Child.</param>
        public abstract void PutObject(AwsObjectBase child);

        /// <summary>
        /// valueフィールドに値設定.
        /// </summary>
        /// <param name="value">設定する値.</param>
        public abstract void SetValue(string value);

        /// <summary>
        /// フィールドに値を設定.
        /// </summary>
        /// <param name="name">設定するフィールド名.</param>
        /// <param name="value">設定する値.</param>
        public abstract void SetProperty(string name, string value);

        /// <summary>
        /// オブジェクト開始タグ.
        /// </summary>
        /// <returns>The begin token.</returns>
        public abstract string GetBeginToken();

        /// <summary>
        /// オブジェクト開始タグ.
        /// </summary>
        /// <returns>The begin token.</returns>
        public abstract string GetBeginToken(PropertyInfo info);

        /// <summary>
        /// オブジェクト終了タグ.
        /// </summary>
        /// <returns>The end token.</returns>
        public abstract string GetEndToken();

        /// <summary>
        /// 配列オブジェクト開始タグ.
        /// </summary>
        /// <returns>The array item begin token.</returns>
		public abstract string GetArrayItemBeginToken(PropertyInfo info);

        /// <summary>
        /// 配列オブジェクト終了タグ.
        /// </summary>
        /// <returns>The array item end token.</returns>
        public abstract string GetArrayItemEndToken();

        /// <summary>
        /// cryptされないフィールド名一覧
        /// </summary>
        /// <returns></returns>
        public abstract IList<string> GetIgnoreFieldNames();

        /// <summary>
        /// AwsObjectWriterJob calls this when its key is empty.
        /// </summary>
        public abstract void Save(string filePath);

        /// <summary>
        /// AwsObjectWriterJob calls this instead of Save when its key is non-empty.
        /// </summary>
        public abstract void SaveWithEncrypt(string filePath, string key);

		/// <summary>
		/// 親オブジェクトが参照するプロパティー情報を取得する.
		/// </summary>
		public PropertyInfo GetParentPropertyInfo(){
			// Null until a subclass assigns parentPropertyInfo; this base class never sets it.
			return parentPropertyInfo;
		}
	}
}
