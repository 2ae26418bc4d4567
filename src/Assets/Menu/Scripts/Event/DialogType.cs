namespace Menu
{
    /// <summary>
    /// DialogManager が "Menu/Dialog/" + 名前 で読み込むダイアログ.
    /// </summary>
    public enum DialogType
    {
        Achievement,
    }
}
