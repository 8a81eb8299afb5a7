/*
 * Plain data classes that carry filters into, and rows out of, TicketDL's calls. They cover
 * masters, tickets, reports, timesheets and one-time codes. None has behaviour: every member is an
 * auto-property or a nested class, so an unset property stays 0, null or DateTime.MinValue. Some
 * lookups take the customer GUID and others take Customer_Id, and the two numbers differ; in the
 * seeded data GUID 1002 belongs to Customer_Id 2.
 */
using System;
using System.Collections.Generic;

namespace HighriseEntityFramework.DocumentManagement
{
    public class Document
    {
        public int Document_Id { get; set; }
        public string File_Name { get; set; }
    }
}

namespace HighriseEntityFramework
{
    #region Masters
    /// <summary>
    /// Only groups nested classes and has no members of its own, so its types are named
    /// TicketMaster.ContactList and so on.
    /// </summary>
    public class TicketMaster
    {
        /// <summary>
        /// Its properties match the parameters ReportTests passes to SP_CP_GetMasters_Token. There,
        /// WorkItem_Id 0 with Customer_Id 2 gives two result sets: the modules and then the
        /// contacts.
        /// </summary>
        public class CP_MasterDataFilter
        {
            public int WorkItem_Id { get; set; }
            public int Customer_Id { get; set; }
        }
        /// <summary>
        /// Adds nothing to ModuleList, so it carries the same Module_Id and Module_Name.
        /// </summary>
        public class ModuleDataList : ModuleList
        {
        }
        public class ContactList
        {
            public int Contact_Id { get; set; }
            public string Contact_Name { get; set; }
            /// <summary>
            /// Matches the Email column of the second result set of SP_CP_GetMasters_Token, which
            /// ReportTests reads.
            /// </summary>
            public string Email { get; set; }
        }
    }
    /// <summary>
    /// Filled by GetAllModuleList, which takes a GUID. For 1001 it gives Billing (1) and then
    /// Inventory (2), in that order, per MasterTests.
    /// </summary>
    public class ModuleList
    {
        public int Module_Id { get; set; }
        public string Module_Name { get; set; }
    }
    public class Customer
    {
        /// <summary>
        /// The internal number, not the GUID that GetCustomerDetails takes:
        /// GetCustomerDetails(1002) returns the row with Customer_Id 2.
        /// </summary>
        public int Customer_Id { get; set; }
        public string Customer_Name { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
    }
    #endregion
    #region Ticket
    public class TicketBrowseFilter
    {
        /// <summary>
        /// Takes the customer's GUID (1001 in the example), not Customer_Id.
        /// </summary>
        public int Guid { get; set; }
        public int Module_Id { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public int WorkItem_Id { get; set; }
        public int Status { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// PageIndex and PageSize choose one page of rows. The paging total for all pages comes
        /// back beside the list and is read with getTotalRecordCount.
        /// </summary>
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }
    /// <summary>
    /// Used both to raise a ticket through SaveTicket and as a browsed row. SaveTicket answers
    /// "rows#id#token", and PortalTest.Raise reads the middle part as the new WorkItem_Id.
    /// </summary>
    public class TicketDetails
    {
        public int Customer_Id { get; set; }
        public int WorkItem_Id { get; set; }
        /// <summary>
        /// "T" followed by the WorkItem_Id padded to six digits; for example, id 42 gives T000042,
        /// as ReportTests checks in the drill-down.
        /// </summary>
        public string Token_No { get; set; }
        public DateTime WI_date { get; set; }
        public int Module_Id { get; set; }
        public string Version { get; set; }
        public string WorkItem_Desc { get; set; }
        public int Contact_Id { get; set; }
        public string User_Name { get; set; }
        public string Reported_By { get; set; }
        public int PID { get; set; }
        /// <summary>
        /// The reports' Emp_Id selects tickets by this value. ReportTests raises tickets under a
        /// random Employee_Id and reads back only those.
        /// </summary>
        public int Employee_Id { get; set; }
        public string How_Reported { get; set; }
        public int Priority_Id { get; set; }
        public int SCType_Id { get; set; }
        public decimal Efforts_Assigned { get; set; }
        public DateTime Target_Date { get; set; }
        public int Status_Id { get; set; }
    }
    public class TicketListSingleFilter
    {
        public int WorkItem_Id { get; set; }
        public int Customer_Id { get; set; }
        public string UserName { get; set; }
        public int Mode { get; set; }
    }
    public class CommentDetails
    {
        public int Comment_Id { get; set; }
        public string UserName { get; set; }
        public string Remark { get; set; }
        public DateTime Comment_Date { get; set; }
    }
    public class SignOFFDetails
    {
        public int SignOff_Id { get; set; }
        public int Status_Id { get; set; }
        public string UserName { get; set; }
        public string Remark { get; set; }
        public DateTime SignOff_Date { get; set; }
    }
    public class EscalationMap
    {
        public int Level_Id { get; set; }
        public string Level_Name { get; set; }
        public string Email { get; set; }
    }
    public class EscalationDetails
    {
        public int SRNO { get; set; }
        public int Level_Id { get; set; }
        public string UserName { get; set; }
        public string Remark { get; set; }
        public DateTime Escalation_Date { get; set; }
    }
    public class ProgressDetails
    {
        public int Progress_Id { get; set; }
        public int Status_Id { get; set; }
        public string UserName { get; set; }
        public string Remark { get; set; }
        public DateTime Progress_Date { get; set; }
    }
    public class AssignMentDetails
    {
        public int Employee_Id { get; set; }
        public DateTime Assigned_Date { get; set; }
    }
    public class AllCommentsData
    {
        public int WorkItem_Id { get; set; }
        public int Customer_Id { get; set; }
        public string UserName { get; set; }
        public string Remark { get; set; }
        public string EmailID { get; set; }
    }
    public class EscalationData
    {
        public int WorkItem_Id { get; set; }
        public int Customer_Id { get; set; }
        public string UserName { get; set; }
        public string Remark { get; set; }
        public int Level_Id { get; set; }
    }
    public class SignoffData
    {
        public int WorkItem_Id { get; set; }
        public int Customer_Id { get; set; }
        public string UserName { get; set; }
        public string Remark { get; set; }
        public int New_Status_Id { get; set; }
        public string Email_Id { get; set; }
    }
    /// <summary>
    /// CloseTicket takes this with WorkItem_Id and Customer_Id set. The closed ticket then counts
    /// under Closed_Count and shows under drill-down StatusType 2.
    /// </summary>
    public class FilterData
    {
        public int WorkItem_Id { get; set; }
        public int Customer_Id { get; set; }
        public string UserName { get; set; }
        public string Remark { get; set; }
        public string Email_Id { get; set; }
        public int OpenCloseStatus { get; set; }
    }
    public class TokenSummaryFilter
    {
        public int Customer_Id { get; set; }
        public string UserName { get; set; }
    }
    public class TokenSummaryData
    {
        public int Status_Id { get; set; }
        public string Status_Name { get; set; }
        public int Token_Count { get; set; }
    }
    public class EmailFilters
    {
        public int WorkItem_Id { get; set; }
        public int Process_Id { get; set; }
        public int Ref_Id { get; set; }
        public string Email_From { get; set; }
        public string UserName { get; set; }
    }
    #endregion
    #region Reports
    public class WISummaryReportFilter
    {
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public int Customer_Id { get; set; }
        /// <summary>
        /// Limits the summary to one employee's tickets in the date range; ReportTests passes today
        /// to tomorrow.
        /// </summary>
        public int Emp_Id { get; set; }
        public string UserName { get; set; }
        public string HostName { get; set; }
        public string ReportName { get; set; }
        public int Type { get; set; }
        public string Sort_By { get; set; }
    }
    /// <summary>
    /// One row per module. For two Billing tickets (one of them closed) and one open Inventory
    /// ticket, the rows are (Billing, 2, 1, 1) and (Inventory, 1, 1, 0).
    /// </summary>
    public class WorkItemsSummaryReport
    {
        public int Module_Id { get; set; }
        public string Module_Name { get; set; }
        public int SCType_Id { get; set; }
        public int Total_Count { get; set; }
        public int Open_Count { get; set; }
        public int Closed_Count { get; set; }
    }
    /// <summary>
    /// Module_Id and SCType_Id pick one cell of the summary. StatusType 0, the default, lists open
    /// and closed tickets alike; 2 lists only closed ones.
    /// </summary>
    public class WISummaryReportDrillDownFilter
    {
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public int Customer_Id { get; set; }
        public int Emp_Id { get; set; }
        public int Module_Id { get; set; }
        public int SCType_Id { get; set; }
        public string UserName { get; set; }
        public string HostName { get; set; }
        public string ReportName { get; set; }
        public int StatusType { get; set; }
    }
    public class WorkItemsSummaryReportDrillDown
    {
        public int WorkItem_Id { get; set; }
        public string Token_No { get; set; }
        public DateTime WI_date { get; set; }
        public string WorkItem_Desc { get; set; }
        public int Status_Id { get; set; }
    }
    #endregion
    #region TimeSheet
    public class TimeSheetData
    {
        public int Employee_Id { get; set; }
        public DateTime Date { get; set; }
        public int Customer_ID { get; set; }
        public int Module_Id { get; set; }
        public decimal Hours { get; set; }
        public string Remark { get; set; }
        /// <summary>
        /// Splits one day's entries into two kinds, which GetTimesheet reads apart.
        /// </summary>
        public bool IS_GENERAL { get; set; }
    }
    public class TimeSheetFilter
    {
        public int Employee_Id { get; set; }
        public DateTime Date { get; set; }
        public int Customer_ID { get; set; }
        public int Module_Id { get; set; }
        /// <summary>
        /// Chooses which kind GetTimesheet returns. With false, a day holding a 3.5-hour entry and
        /// a general 1-hour entry yields only the 3.5 row.
        /// </summary>
        public bool IS_GENERAL { get; set; }
    }
    /// <summary>
    /// SaveTimeSheet takes the whole list and replaces that employee's rows for the day, general
    /// ones included. Saving only 6.25 after 3.5 and a general 1 leaves just the 6.25 row.
    /// </summary>
    public class TimesheetList
    {
        public List<TimeSheetData> lstTimesheet { get; set; }
    }
    #endregion
    #region OTP
    /// <summary>
    /// SendOTP answers "1" after storing a six-digit email code and a mobile code on the Customer
    /// row of Customer_Id.
    /// </summary>
    public class SendOTPFilter
    {
        public int Customer_Id { get; set; }
        public string Customer_Name { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public int GUID { get; set; }
    }
    /// <summary>
    /// VerifyOTP answers "OTP verified" only with both stored codes; the email code alone gives
    /// "Invalid OTP".
    /// </summary>
    public class VerifyOTPFilter
    {
        public int Customer_Id { get; set; }
        public string Email_OTP { get; set; }
        public string Mobile_OTP { get; set; }
    }
    #endregion
}
