using DataAccessLayer;

namespace Tests
{
    /// <summary>Points SqlHelper at the SQL Server stand-in that stubs/start.sh starts.</summary>
    public abstract class PortalTest
    {
        protected readonly TicketDL dl;

        protected PortalTest()
        {
            SqlHelper.strConnectionString = "Server=127.0.0.1,1433;Database=portal;User ID=portal;Password=portal;Encrypt=false";
            dl = new TicketDL();
        }
    }
}
