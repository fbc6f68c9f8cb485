/*
 * Holds working time as whole days plus minutes; Hours truncates, so 150 minutes reports 2.
 */
namespace WelteNo.Common.CommonDateTime.GetWorkingTimeBetweenDates
{
    internal class WorkingTime
    {
        public WorkingTime()
        {

        }
        public int Days { get; set; }
        public int Minutes { get; set; }
        public int Hours { get { return Minutes / 60; } }
    }
}
