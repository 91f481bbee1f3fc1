/*
 * A custom notification button: a title and the action it runs.
 */
namespace Core.Common.Notifications
{
    using System;

    public class NotificationButtonInfo
    {
        public string Title { get; set; }
        public Action InvocationHandler { get; set; }
    }
}
