/*
 * Notification shapes: one notification entry, and a post body pairing a user token with a
 * notification ID and an archive flag.
 */
namespace JalveNix.Tecnicos.ServiceModels
{
    public class NotificationServiceModel
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string CodeOS { get; set; }
        public string Description { get; set; }
        public string DateCreated { get; set; }
        public bool IsArhive { get; set; }
    }

    public class PostDataNotification
    {
        public string UserToken { get; set; }
        public int NotificationID { get; set; }
        public bool IsArchive { get; set; }
    }
}
