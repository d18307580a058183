using System;

namespace WelbeVel.IAP.SpecialOffers
{
    /// <summary>
    /// An offer that runs every day from StartHour to EndHour of the local day.
    /// </summary>
    [Serializable]
    public class DailyOffer : SpecialOfferBase
    {
        public float StartHour;
        public float EndHour = 24;

        public override bool IsSpecialOffer
        {
            get
            {
                double hour = DateTime.Now.TimeOfDay.TotalHours;
                return hour >= StartHour && hour < EndHour;
            }
        }

        //Local time at which today's window closes
        public DateTime GetEndTime()
        {
            return DateTime.Today.AddHours(EndHour);
        }
    }
}
