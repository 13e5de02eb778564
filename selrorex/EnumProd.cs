namespace selrorex
{
    /// <summary>
    /// Values of Settings.Production.
    /// </summary>
    public static class EnumProd
    {
        public const int Przodek = 0;
    }
}
