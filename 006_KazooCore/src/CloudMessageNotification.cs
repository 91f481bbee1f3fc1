/*
 * A MessageNotification subtype that adds nothing but its type; both constructors pass their
 * arguments straight to the base.
 */
namespace Kazoo.Core
{
	public class CloudMessageNotification : MessageNotification
	{
		public CloudMessageNotification(object aSender, EMessageNotificationType aType, EMessageNotification aMessage)
			: base(aSender, aType, aMessage)
		{
		}

		public CloudMessageNotification(object aSender, EMessageNotificationType aType, EMessageNotification aMessage, params object[] aParams)
			: base(aSender, aType, aMessage, aParams)
		{
		}
	}
}
