/*
 * Exercises the report, timesheet, OTP and SqlHelper calls through the stub server. Each test
 * instance draws a random employee id of 1000 or more and writes its tickets and timesheet rows
 * under it. Counts and lists filtered by Emp_Id or Employee_Id therefore leave out rows that other
 * tests wrote. The OTP and SqlHelper tests also open MariaDB directly, to read stored codes or to
 * create a test procedure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccessLayer;
using HighriseEntityFramework;
using MySqlConnector;
using Xunit;

namespace Tests
{
    public class ReportTests : PortalTest
    {
        readonly int employee = Random.Shared.Next(1000, int.MaxValue);

        /// <summary>
        /// Raises a ticket for customer 1 under this test's employee, closes it at once when closed
        /// is set, and returns the new WorkItem_Id.
        /// </summary>
        int RaiseForEmployee(int module, bool closed = false)
        {
            var ticket = NewTicket("report");
            (ticket.Module_Id, ticket.Employee_Id) = (module, employee);
            int id = Raise(ticket);
            if (closed) dl.CloseTicket(new FilterData { WorkItem_Id = id, Customer_Id = 1 });
            return id;
        }

        [Fact]
        public void GetWorkItems_SummaryReport_List_counts_by_module_and_type()
        {
            RaiseForEmployee(2);
            RaiseForEmployee(1);
            RaiseForEmployee(1, closed: true);
            var report = dl.GetWorkItems_SummaryReport_List(new WISummaryReportFilter { FromDate = DateTime.Today, ToDate = DateTime.Today.AddDays(1), Emp_Id = employee });
            // Module 1 is Billing, with two tickets of which one is closed; module 2 is Inventory,
            // with one open ticket.
            Assert.Equal(new[] { ("Billing", 2, 1, 1), ("Inventory", 1, 1, 0) }, report.Select(r => (r.Module_Name, r.Total_Count, r.Open_Count, r.Closed_Count)));
        }

        [Fact]
        public void GetWorkItems_SummaryReport_DrillDown_List_returns_the_tickets_of_one_cell()
        {
            // open is raised before closed, so its WorkItem_Id is smaller, matching the order the
            // drill-down returns.
            int open = RaiseForEmployee(1), closed = RaiseForEmployee(1, closed: true);
            RaiseForEmployee(2);
            var filter = new WISummaryReportDrillDownFilter { FromDate = DateTime.Today, ToDate = DateTime.Today.AddDays(1), Emp_Id = employee, Module_Id = 1, SCType_Id = 1 };
            // StatusType left at 0 lists both tickets of the module-1, type-1 cell; the module-2
            // ticket falls outside the cell.
            Assert.Equal(new[] { open, closed }, dl.GetWorkItems_SummaryReport_DrillDown_List(filter).Select(t => t.WorkItem_Id));
            filter.StatusType = 2;
            var row = Assert.Single(dl.GetWorkItems_SummaryReport_DrillDown_List(filter));
            // The token is "T" plus the id in six digits, so id 42 would give T000042.
            Assert.Equal((closed, "T" + closed.ToString("D6"), DateTime.Today), (row.WorkItem_Id, row.Token_No, row.WI_date));
        }

        [Fact]
        public void SaveTimeSheet_replaces_the_days_rows_and_GetTimesheet_reads_them()
        {
            var day = DateTime.Today;
            TimeSheetData Entry(decimal hours, bool general) => new TimeSheetData { Employee_Id = employee, Date = day, Customer_ID = 1, Module_Id = 2, Hours = hours, Remark = "work", IS_GENERAL = general };
            var filter = new TimeSheetFilter { Employee_Id = employee, Date = day };

            // The general entry is stored too, but the filter's IS_GENERAL of false hides it.
            Assert.True(dl.SaveTimeSheet(new TimesheetList { lstTimesheet = new List<TimeSheetData> { Entry(3.5m, false), Entry(1m, true) } }) > 0);
            var row = Assert.Single(dl.GetTimesheet(filter));
            Assert.Equal((3.5m, "work", 2, day, false), (row.Hours, row.Remark, row.Module_Id, row.Date, row.IS_GENERAL));

            // A second save for the same employee and day replaces both earlier rows, so only 6.25
            // is read and no general row is left.
            dl.SaveTimeSheet(new TimesheetList { lstTimesheet = new List<TimeSheetData> { Entry(6.25m, false) } });
            Assert.Equal(6.25m, Assert.Single(dl.GetTimesheet(filter)).Hours);
            filter.IS_GENERAL = true;
            Assert.Empty(dl.GetTimesheet(filter));
        }

        /// <summary>Opens the MariaDB database behind the stand-in, for what no TicketDL job reads or writes.</summary>
        static MySqlConnection OpenMariaDb()
        {
            var db = new MySqlConnection("Server=127.0.0.1;Database=portal;User ID=portal;Password=portal");
            db.Open();
            return db;
        }

        [Fact]
        public void SendOTP_stores_codes_that_VerifyOTP_accepts()
        {
            // Customer_Id 2 and GUID 1002 name the same customer.
            Assert.Equal("1", dl.SendOTP(new SendOTPFilter { Customer_Id = 2, Customer_Name = "Globex Foods", GUID = 1002 }));
            using var db = OpenMariaDb();
            using var cmd = new MySqlCommand("SELECT Email_OTP, Mobile_OTP FROM Customer WHERE Customer_Id = @id", db);
            cmd.Parameters.AddWithValue("@id", 2);
            using var codes = cmd.ExecuteReader();
            codes.Read();
            Assert.Matches("^[0-9]{6}$", codes.GetString(0));
            Assert.Equal("OTP verified", dl.VerifyOTP(new VerifyOTPFilter { Customer_Id = 2, Email_OTP = codes.GetString(0), Mobile_OTP = codes.GetString(1) }));
            Assert.Equal("Invalid OTP", dl.VerifyOTP(new VerifyOTPFilter { Customer_Id = 2, Email_OTP = codes.GetString(0) }));
        }

        [Fact]
        public void GetMultipleResultSets_returns_a_table_a_result_set_or_null()
        {
            // Two result sets arrive as two tables: customer 2's modules and contacts.
            var ds = new SqlHelper().GetMultipleResultSets("SP_CP_GetMasters_Token", new Dictionary<string, object> { { "@WorkItem_Id", 0 }, { "@Customer_Id", 2 } });
            Assert.Equal(2, ds.Tables.Count);
            Assert.Equal("Payroll", ds.Tables[0].Rows[0]["Module_Name"]);
            Assert.Equal("meera@globex.example", ds.Tables[1].Rows[0]["Email"]);
            // A procedure that returns no result set gives null rather than an empty DataSet.
            Assert.Null(new SqlHelper().GetMultipleResultSets("SP_CP_TokenAlert_Update", new Dictionary<string, object> { { "@Item_Id", -1 }, { "@Remark", "" }, { "@UserName", "" } }));
        }

        [Fact]
        public void GetSingleDataList_and_GetMultipleDataList_return_the_output_value_set_after_the_rows()
        {
            // CREATE OR REPLACE lets the test run again. The procedure returns SP_CP_GetModules'
            // rows, then sets the INOUT Total to that GUID's module count.
            using (var db = OpenMariaDb())
                new MySqlCommand("CREATE OR REPLACE PROCEDURE SP_Test_Modules_Count(GUID INT, INOUT Total INT) BEGIN CALL SP_CP_GetModules(GUID);" +
                    " SELECT COUNT(*) INTO Total FROM Module m JOIN Customer c ON c.Customer_Id = m.Customer_Id WHERE c.GUID = GUID; SELECT Total; END", db).ExecuteNonQuery();
            var param = new Dictionary<string, object> { { "@GUID", 1001 }, { "@Total", 0 } };
            var outParams = new List<string> { "@Total" };
            // The list holds only the two module rows of GUID 1001, and the output value 2 is
            // written back into param.
            Assert.Equal(2, new SqlHelper().GetSingleDataList<ModuleList>("SP_Test_Modules_Count", ref param, outParams).Count);
            Assert.Equal(2, param["@Total"]);
            // Reset so the next assertion shows that GetMultipleDataList sets the value itself.
            param["@Total"] = 0;
            // Starts with one empty ModuleList and ends with exactly the two module rows, so the
            // starting item is not kept.
            var lists = new List<List<object>> { new List<object> { new ModuleList() } };
            new SqlHelper().GetMultipleDataList(ref lists, "SP_Test_Modules_Count", ref param, outParams);
            Assert.Equal(2, lists[0].Count);
            Assert.Equal(2, param["@Total"]);
        }
    }
}
