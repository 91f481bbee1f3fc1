/*
 * Turns a created-ticket value into the success message, choosing the text by the ticket type
 * named in the converter parameter.
 */
using Android.App;
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;
using Core;
using Peldevio.Ticketing;

namespace KazooAndroid
{
    public class TicketCreatedValueConverter : MvxValueConverter
    {
        public override Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // A null value gives null, so no message is shown.
                return null;
            }
         
            var ticketType = ETicketType.eProblem;

            // parameter must be non-null. Its text, such as "eEnhancement", is matched against the
            // ETicketType names.
            Enum.TryParse(parameter.ToString(), out ticketType);


            if (ticketType == ETicketType.eEnhancement)
            { 
              // For enhancements the value is inserted into the success description format. Other
              // types get the fixed success message without it.
              return string.Format(Application.Context.GetString(Resource.String.support_request_was_successful_description), value);
            }
            return Application.Context.GetString(Resource.String.request_was_successful);
        }
    }
}
