/*
 * Exercises the ticket data layer end to end through `dl`: each test creates tickets with
 * `NewTicket` and `Raise`, calls one save, query or alert method, and checks the '#'-separated
 * result string or the lists read back through `GetTokenDetails_Single`. Customer 1 owns the
 * tickets. Customer 2 is used to show that writes against another customer's ticket return an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccessLayer;
using HighriseEntityFramework;
using HighriseEntityFramework.ExtensionMethods;
using Xunit;

namespace Tests
{
    /// <summary>
    /// `dl`, `NewTicket` and `Raise` are used without being declared here, so they are inherited
    /// from `PortalTest`.
    /// </summary>
    public class TicketTests : PortalTest
    {
        /// <summary>
        /// Splits a success result on '#' and asserts that the first field is a positive number,
        /// passing the raw result as the failure message. An empty failure result would make
        /// `int.Parse` throw, so failures are compared to "" directly instead of going through this
        /// helper.
        /// </summary>
        static string[] Parts(string result)
        {
            var parts = result.Split('#');
            Assert.True(int.Parse(parts[0]) > 0, result);
            return parts;
        }

        [Fact]
        public void SaveTicket_inserts_then_updates_and_records_a_new_assignment()
        {
            var ticket = NewTicket("printer jams");
            var parts = Parts(dl.SaveTicket(ticket));
            ticket.WorkItem_Id = int.Parse(parts[1]);
            // The ticket number is "T" plus the id padded to six digits, so id 42 gives "T000042".
            Assert.Equal("T" + ticket.WorkItem_Id.ToString("D6"), parts[2]);

            ticket.WorkItem_Desc = "printer jams on A3";
            ticket.Employee_Id = 9;
            // Only the fields after the first are compared, which shows that an update keeps the
            // same id and ticket number.
            Assert.Equal(parts[1..], Parts(dl.SaveTicket(ticket))[1..]);
            var single = dl.GetTokenDetails_Single(new TicketListSingleFilter { WorkItem_Id = ticket.WorkItem_Id, Customer_Id = 1 });
            Assert.Equal("printer jams on A3", ((TicketDetails)Assert.Single(single[0])).WorkItem_Desc);
            // Changing `Employee_Id` appends an assignment, so the history reads 7 from the insert
            // and then 9.
            Assert.Equal(new[] { 7, 9 }, single[7].Cast<AssignMentDetails>().Select(a => a.Employee_Id));

            ticket.Customer_Id = 2;
            // After `Customer_Id` changes to 2, the save is rejected with an empty string.
            Assert.Equal("", dl.SaveTicket(ticket));
        }

        [Fact]
        public void GetTokenDetails_List_filters_pages_newest_first_and_counts_all_matches()
        {
            // The GUID tag makes the `Description` filter match only the tickets raised in this
            // test.
            string tag = Guid.NewGuid().ToString("N");
            int first = Raise(NewTicket(tag + " one")), second = Raise(NewTicket(tag + " two")), third = Raise(NewTicket(tag + " three"));
            Raise(NewTicket(tag + " other customer", 2));
            var filter = new TicketBrowseFilter { Guid = 1001, FromDate = DateTime.Today, ToDate = DateTime.Today.AddDays(1), Description = tag, PageIndex = 1, PageSize = 2 };

            var page = dl.GetTokenDetails_List(filter);
            // Page size 2 with 1-based `PageIndex` 1 returns the two newest, third then second.
            // Page 2 holds first.
            Assert.Equal(new[] { third, second }, page.Select(t => t.WorkItem_Id));
            // The total counts every match, not just this page, and it leaves out the ticket
            // raised for customer 2.
            Assert.Equal(3, page.getTotalRecordCount());
            filter.PageIndex = 2;
            Assert.Equal(first, Assert.Single(dl.GetTokenDetails_List(filter)).WorkItem_Id);

            filter.PageIndex = 1;
            filter.WorkItem_Id = second;
            var one = Assert.Single(dl.GetTokenDetails_List(filter));
            // Adding `WorkItem_Id` narrows the result to that one ticket. Its status 1 and effort
            // of 2.5 were set without this test supplying them.
            Assert.Equal((tag + " two", 1, 2.5m), (one.WorkItem_Desc, one.Status_Id, one.Efforts_Assigned));
        }

        [Fact]
        public void GetTokenDetails_Single_returns_the_eight_lists_in_order()
        {
            int id = Raise(NewTicket("slow reports"));
            dl.SaveAllComments(new AllCommentsData { WorkItem_Id = id, Customer_Id = 1, UserName = "asha", Remark = "any news?" });
            dl.SaveEscalation(new EscalationData { WorkItem_Id = id, Customer_Id = 1, UserName = "asha", Remark = "urgent", Level_Id = 2 });
            // The sign-off with `New_Status_Id` 3 changes the ticket's status and also adds a
            // progress entry.
            dl.SaveSignoff(new SignoffData { WorkItem_Id = id, Customer_Id = 1, UserName = "asha", Remark = "done", New_Status_Id = 3 });

            var lists = dl.GetTokenDetails_Single(new TicketListSingleFilter { WorkItem_Id = id, Customer_Id = 1, UserName = "asha" });
            // The list index decides the row type: 0 ticket, 1 comments, 2 sign-offs, 3 escalation
            // levels, 4 escalations, 6 progress, 7 assignments. List 5 stays empty after these
            // calls.
            Assert.Equal(8, lists.Count);
            Assert.Equal(3, ((TicketDetails)Assert.Single(lists[0])).Status_Id);
            Assert.Equal("any news?", ((CommentDetails)Assert.Single(lists[1])).Remark);
            Assert.Equal(3, ((SignOFFDetails)Assert.Single(lists[2])).Status_Id);
            Assert.Equal(new[] { "Team Lead", "Manager" }, lists[3].Cast<EscalationMap>().Select(l => l.Level_Name));
            Assert.Equal(2, ((EscalationDetails)Assert.Single(lists[4])).Level_Id);
            Assert.Empty(lists[5]);
            Assert.Equal("done", ((ProgressDetails)Assert.Single(lists[6])).Remark);
            Assert.Equal(7, ((AssignMentDetails)Assert.Single(lists[7])).Employee_Id);
        }

        [Fact]
        public void SaveAllComments_returns_the_comment_id_and_the_addresses_to_notify()
        {
            int id = Raise(NewTicket("login fails"));
            var parts = Parts(dl.SaveAllComments(new AllCommentsData { WorkItem_Id = id, Customer_Id = 1, UserName = "asha", Remark = "retry", EmailID = "boss@acme.example" }));
            // Field 1 is the comment id. Field 2 joins the supplied `EmailID` and then the user's
            // address, separated by ';'.
            Assert.Equal("boss@acme.example;asha@acme.example", parts[2]);
            var comment = (CommentDetails)Details(id)[1].Single();
            Assert.Equal(comment.Comment_Id.ToString(), parts[1]);
            Assert.Equal("", dl.SaveAllComments(new AllCommentsData { WorkItem_Id = id, Customer_Id = 2, UserName = "x", Remark = "not mine" }));
        }

        [Fact]
        public void SaveEscalation_returns_the_new_serial()
        {
            int id = Raise(NewTicket("data lost"));
            var parts = Parts(dl.SaveEscalation(new EscalationData { WorkItem_Id = id, Customer_Id = 1, UserName = "asha", Remark = "urgent", Level_Id = 1 }));
            var escalation = (EscalationDetails)Details(id)[4].Single();
            // Field 1 of the escalation result is the new row's `SRNO`.
            Assert.Equal((escalation.SRNO.ToString(), "urgent"), (parts[1], escalation.Remark));
        }

        [Fact]
        public void SaveSignoff_sets_the_status_and_returns_the_addresses_and_progress_id()
        {
            int id = Raise(NewTicket("needs sign-off"));
            // For a sign-off, field 1 holds the addresses and field 2 holds the progress id.
            var parts = Parts(dl.SaveSignoff(new SignoffData { WorkItem_Id = id, Customer_Id = 1, UserName = "asha", Remark = "ok", New_Status_Id = 3 }));
            var lists = Details(id);
            Assert.Equal("asha@acme.example", parts[1]);
            Assert.Equal(((ProgressDetails)lists[6].Single()).Progress_Id.ToString(), parts[2]);
            Assert.Equal(3, ((TicketDetails)lists[0].Single()).Status_Id);
        }

        [Fact]
        public void CloseTicket_closes_on_status_0_and_reopens_otherwise()
        {
            int id = Raise(NewTicket("to close"));
            var close = new FilterData { WorkItem_Id = id, Customer_Id = 1, UserName = "asha", Email_Id = "boss@acme.example" };
            // `OpenCloseStatus` is left at 0 here, so the ticket closes and its status becomes 2.
            Assert.Equal("boss@acme.example;asha@acme.example", Parts(dl.CloseTicket(close))[1]);
            Assert.Equal(2, StatusOf(id));
            // `OpenCloseStatus` 1 reopens the ticket, setting status 1. Without an `Email_Id`,
            // only one address comes back.
            Assert.Equal("asha@acme.example", Parts(dl.CloseTicket(new FilterData { WorkItem_Id = id, Customer_Id = 1, OpenCloseStatus = 1 }))[1]);
            Assert.Equal(1, StatusOf(id));
            Assert.Equal("", dl.CloseTicket(new FilterData { WorkItem_Id = id, Customer_Id = 2 }));
        }

        List<List<object>> Details(int id) => dl.GetTokenDetails_Single(new TicketListSingleFilter { WorkItem_Id = id, Customer_Id = 1 });

        /// <summary>
        /// `Single` throws if the ticket row is missing, for example after a delete.
        /// </summary>
        int StatusOf(int id) => ((TicketDetails)Details(id)[0].Single()).Status_Id;

        [Fact]
        public void DeleteToken_deletes_only_the_customers_ticket()
        {
            int id = Raise(NewTicket("raised by mistake"));
            Assert.Equal("", dl.DeleteToken(new FilterData { WorkItem_Id = id, Customer_Id = 2 }));
            Assert.Equal("asha@acme.example", Parts(dl.DeleteToken(new FilterData { WorkItem_Id = id, Customer_Id = 1, UserName = "asha" }))[1]);
            // After the delete, list 0 is empty, so `StatusOf` would throw here.
            Assert.Empty(Details(id)[0]);
        }

        [Fact]
        public void GetTokenSummary_counts_the_customers_tickets_by_status()
        {
            // `Single` requires exactly one "Open" row in customer 2's summary.
            int Open() => dl.GetTokenSummary(new TokenSummaryFilter { Customer_Id = 2 }).Single(s => s.Status_Name == "Open").Token_Count;
            int before = Open();
            Raise(NewTicket("summary", 2));
            Assert.Equal(before + 1, Open());
            // Summary rows come back ordered by `Status_Id`.
            Assert.Equal(new[] { 1, 2, 3 }, dl.GetTokenSummary(new TokenSummaryFilter { Customer_Id = 2 }).Select(s => s.Status_Id));
        }

        [Fact]
        public void GetCP_GetMasters_Token_returns_modules_then_contacts()
        {
            var lists = dl.GetCP_GetMasters_Token(new TicketMaster.CP_MasterDataFilter { Customer_Id = 1 });
            Assert.Equal(new[] { "Billing", "Inventory" }, lists[0].Cast<TicketMaster.ModuleDataList>().Select(m => m.Module_Name));
            Assert.Equal(new[] { "asha@acme.example", "ravi@acme.example" }, lists[1].Cast<TicketMaster.ContactList>().Select(c => c.Email));
        }

        [Fact]
        public void EmailTokenAlert_queues_an_alert_to_the_contact_and_TokenAlertUpdate_marks_it_sent()
        {
            int id = Raise(NewTicket("alert me"));
            // The result is a `DataTable`, and a valid ticket yields exactly one queued alert row.
            var alert = dl.EmailTokenAlert(new EmailFilters { WorkItem_Id = id, Process_Id = 4, Ref_Id = 5, Email_From = "desk@support.example", UserName = "desk" }).Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal(("T" + id.ToString("D6"), "asha@acme.example", 4), (alert["Token_No"], alert["Email_To"], alert["Process_Id"]));
            // Marking the queued item as sent returns 1. An unknown id such as -1 returns 0.
            Assert.Equal(1, dl.TokenAlertUpdate((int)alert["Item_Id"], "sent", "desk"));
            Assert.Equal(0, dl.TokenAlertUpdate(-1, "sent", "desk"));
            // For an unknown ticket the method returns null rather than an empty table.
            Assert.Null(dl.EmailTokenAlert(new EmailFilters { WorkItem_Id = -1, Email_From = "desk@support.example" }));
        }
    }
}
