namespace MasterAppLib.Model
{
    /// <summary>
    /// State of a service (the sector or a street marketing). Na means the plan does not have it.
    /// </summary>
    public enum EstadoServico
    {
        Na,
        NaoIniciado,
        Iniciado,
        Parado,
        Terminado
    }

    /// <summary>
    /// A yes/no task that a plan may not have (Na).
    /// </summary>
    public enum EstadoBooleano
    {
        Na,
        NaoFeito,
        Feito
    }
}
