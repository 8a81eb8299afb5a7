/*
 * Gives each test a TicketDL after setting the static connection string. This happens again for
 * every test, because xUnit builds a new test-class instance per test.
 */
using System;
using DataAccessLayer;
using HighriseEntityFramework;

namespace Tests
{
    /// <summary>Points SqlHelper at the SQL Server stand-in that stubs/start.sh starts, and raises tickets.</summary>
    public abstract class PortalTest
    {
        protected readonly TicketDL dl;

        protected PortalTest()
        {
            SqlHelper.strConnectionString = "Server=127.0.0.1,1433;Database=portal;User ID=portal;Password=portal;Encrypt=false";
            dl = new TicketDL();
        }

        /// <summary>
        /// Customer 1 gets module 1 and contact 1; any other customer gets module 3 and contact 3.
        /// </summary>
        protected static TicketDetails NewTicket(string description, int customer = 1) => new TicketDetails
        {
            Customer_Id = customer, WI_date = DateTime.Today, Target_Date = DateTime.Today.AddDays(7),
            Module_Id = customer == 1 ? 1 : 3, Contact_Id = customer == 1 ? 1 : 3, WorkItem_Desc = description,
            User_Name = "tester", Employee_Id = 7, Efforts_Assigned = 2.5m, Priority_Id = 1, SCType_Id = 1,
        };

        /// <summary>
        /// SaveTicket answers "rows#id#token", and the middle part is the new WorkItem_Id.
        /// </summary>
        protected int Raise(TicketDetails ticket) => int.Parse(dl.SaveTicket(ticket).Split('#')[1]);
    }
}
