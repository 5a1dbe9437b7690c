/*
 * Request bodies for scheduling: accepting or rejecting a scheduled service order with a message,
 * and rolling a scheduling back.
 */
using JalveNix.Tecnicos.Models;

namespace JalveNix.Tecnicos.ServiceModels
{
    public class PostDataScheduling
    {
        public PostDataScheduling()
        {

        }
        /// <summary>
        /// SchedulingID takes ScheduleId and OSID takes ServiceOrderId from the order; user and
        /// serviceOrder must not be null, since their members are read directly.
        /// </summary>
        public PostDataScheduling(User user, ServiceOrder serviceOrder, bool accept, string msg)
        {
            this.UserToken = user.UserToken;
            this.SchedulingID = serviceOrder.ScheduleId;
            this.SchedulingAccept = accept;
            this.OSID = serviceOrder.ServiceOrderId;
            this.Msg = msg;
        }

        public string UserToken { get; set; }
        public int SchedulingID { get; set; }
        public bool SchedulingAccept { get; set; }
        public int OSID { get; set; }
        public string Msg { get; set; }
    }

    public class PostDataRollbackScheduling
    {
        public PostDataRollbackScheduling()
        {

        }
        /// <summary>
        /// Carries only the token and ScheduleId, with no OSID or message.
        /// </summary>
        public PostDataRollbackScheduling(User user, ServiceOrder serviceOrder)
        {
            this.UserToken = user.UserToken;
            this.SchedulingID = serviceOrder.ScheduleId;
        }

        public string UserToken { get; set; }
        public int SchedulingID { get; set; }
    }
}
