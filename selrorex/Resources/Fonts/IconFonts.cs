namespace selrorex.Resources.Fonts
{
    /// <summary>
    /// Glyphs of the "MI" icon font.
    /// </summary>
    public static class IconFonts
    {
        public const string Download = "\U000F01DA";
        public const string CloudUpload = "\U000F0167";
        public const string CloudSync = "\U000F063F";
        public const string Description = "\U000F0219";
        public const string ClearAll = "\U000F0B2B";
    }
}
