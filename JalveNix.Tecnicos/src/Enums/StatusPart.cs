namespace JalveNix.Tecnicos.Enums
{
    /// <summary>
    /// Values of PartOrder.Status; 2 means the parts were picked up.
    /// </summary>
    public enum StatusPart
    {
        Concluido = 2
    }
}
