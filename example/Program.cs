// Raises a ticket for the sample customer (GUID 1001) and lists that customer's tickets, through
// the SQL Server stand-in that stubs/start.sh starts.
using System;
using DataAccessLayer;
using HighriseEntityFramework;
using HighriseEntityFramework.ExtensionMethods;

// SqlHelper keeps this connection string in a static member, so it is set before TicketDL is
// created, as PortalTest also does. Encrypt=false suits the stub server, which offers no
// encryption.
SqlHelper.strConnectionString = "Server=127.0.0.1,1433;Database=portal;User ID=portal;Password=portal;Encrypt=false";
var dl = new TicketDL();
// GetCustomerDetails takes the customer's GUID, not its Customer_Id, and returns a list.
var customer = dl.GetCustomerDetails(1001)[0];

string saved = dl.SaveTicket(new TicketDetails
{
    Customer_Id = customer.Customer_Id, WI_date = DateTime.Now, Target_Date = DateTime.Today.AddDays(3),
    Module_Id = 1, Contact_Id = 1, WorkItem_Desc = "Invoice totals are rounded wrongly", User_Name = "asha",
    Reported_By = "Asha Rao", How_Reported = "Portal", Priority_Id = 2, SCType_Id = 1, Efforts_Assigned = 1.5m,
});
Console.WriteLine($"Raised for {customer.Customer_Name}: {saved} (rows#id#token)");

var tickets = dl.GetTokenDetails_List(new TicketBrowseFilter
{
    Guid = 1001, FromDate = DateTime.Today.AddDays(-30), ToDate = DateTime.Today.AddDays(1), PageIndex = 1, PageSize = 10,
});
// getTotalRecordCount gives the paging total kept beside the list, or 0 when none was set, so it
// can exceed the ten rows shown.
Console.WriteLine($"{tickets.getTotalRecordCount()} ticket(s) in the last 30 days, newest first:");
foreach (var ticket in tickets)
    Console.WriteLine($"  {ticket.Token_No}  {ticket.WI_date:yyyy-MM-dd HH:mm}  status {ticket.Status_Id}  {ticket.WorkItem_Desc}");
