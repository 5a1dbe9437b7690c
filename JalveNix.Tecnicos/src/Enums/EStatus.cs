namespace JalveNix.Tecnicos.Enums
{
    /// <summary>
    /// Values of ServiceOrder.StatusCode: 1 for an accepted order not yet visited, 2 once the
    /// technician has arrived. Orders up to Realizada are still refreshed from the server one by
    /// one; a started report (3 and above) is left alone.
    /// </summary>
    public enum EStatus
    {
        NaoAvaliada = 1,
        Realizada = 2
    }
}
