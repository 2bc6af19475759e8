namespace GALVOTEC.Input
{
    /// <summary>
    /// キーの名前
    /// </summary>
    public enum KeyName
    {
        /// <summary>
        /// Logical input names, separate from the physical pad buttons.
        /// </summary>
        keyUp,      //↑キー
        keyDown,    //↓キー
        keyRight,   //→
        keyLeft,    //←
        keyA,       //Aボタン
        keyB,       //Bボタン
        keyX,       //Xボタン
        keyStart,   //Startボタン
        keyL,
        keyR,
    }
}
