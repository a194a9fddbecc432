/*
 * Extends Syncfusion's ScheduleAppointment with four string identifier properties, each a plain
 * get/set over its own private field with no validation.
 */
using Syncfusion.SfSchedule.XForms;

namespace LorraZo.Views
{
    public class CustomAppointment : ScheduleAppointment
    {
        string appointment_id;
        string business_id;
        string customer_id;
        string service_id;

        public string AppointmentId
        {
            get { return appointment_id; }
            set { appointment_id = value; }
        }

        public string BusinessId
        {
            get { return business_id; }
            set { business_id = value; }
        }

        public string CustomerId
        {
            get { return customer_id; }
            set { customer_id = value; }
        }
        public string ServiceId
        {
            get { return service_id; }
            set { service_id = value; }
        }

        /// <summary>
        /// The ids are not set here, so each stays null until assigned.
        /// </summary>
        public CustomAppointment()
        {
        }
    }
}
