namespace JalveNix.Tecnicos.Enums
{
    /// <summary>
    /// Values of ServiceOrder.Status: 2 once the scheduling is accepted, 3 once the report is
    /// signed.
    /// </summary>
    public enum EStatusOS
    {
        Aceita = 2,
        Atendida = 3
    }
}
