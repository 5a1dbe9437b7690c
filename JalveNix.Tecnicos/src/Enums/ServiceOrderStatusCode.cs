/*
 * Order statuses numbered by declaration order, from PENDENTE at zero.
 */
namespace JalveNix.Tecnicos.Enums
{
    public enum ServiceOrderStatusCode
    {
        PENDENTE,
        ACEITA,
        INICIADA,
        EM_ANDAMENTO,
        FINALIZADA,
        CONCLUIDA
    }
}
