namespace JalveNix.Tecnicos.Utils
{
    public static class Constant
    {
        /// <summary>
        /// StatusCode steps of a service order: the report runs from INITIATED (3) through
        /// WAITING_BUDGET_APPROVAL (5); above that it is signed.
        /// </summary>
        public enum OSStatus
        {
            INITIATED = 3,
            WAITING_BUDGET_APPROVAL = 5
        }
    }
}
