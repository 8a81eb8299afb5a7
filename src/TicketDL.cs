/*
 * Turns ticket, comment, escalation, sign-off, report, timesheet and OTP requests into stored
 * procedure calls through one SqlHelper per instance. Each method copies filter fields into a
 * dictionary keyed by the procedure's parameter names, then calls a reader or non-query method of
 * SqlHelper. Save-style methods join the affected-row count with output values into a
 * '#'-separated string, and return an empty string when the count is zero or negative.
 * Multi-result methods seed one list per result set with a prototype object that tells SqlHelper
 * which type to build.
 */
using System.Collections.Generic;
using System.Data;
using HighriseEntityFramework;
using HighriseEntityFramework.DocumentManagement;

namespace DataAccessLayer
{
    public class TicketDL
    {
        /// <summary>
        /// Built in the constructor, so SqlHelper.strConnectionString must already be set when a
        /// TicketDL is created.
        /// </summary>
        private SqlHelper objSqlHelper;
        /// <summary>
        /// Shared by both multi-result methods and replaced with a new list on each call, so the
        /// returned reference stays with the caller while the next call builds a fresh one.
        /// </summary>
        List<List<object>> lst;

        public TicketDL()
        {
            objSqlHelper = new SqlHelper();
        }
        
        /// <summary>
        /// Passes the GUID as the only parameter and maps the procedure's rows onto ModuleList
        /// properties by column name.
        /// </summary>
        public List<ModuleList>GetAllModuleList(int GUID)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@GUID", GUID);
            return objSqlHelper.GetSingleDataList<ModuleList>("SP_CP_GetModules", ref param);
        
        }


        /// <summary>
        /// Page index and size are forwarded to the procedure. If it returns a second result set,
        /// SqlHelper attaches its first value to the list as the total record count.
        /// </summary>
        public List<TicketDetails> GetTokenDetails_List(TicketBrowseFilter objFilter)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@GUID", objFilter.Guid);
            param.Add("@Module_Id", objFilter.Module_Id);
            param.Add("@From_Date", objFilter.FromDate);
            param.Add("@To_Date", objFilter.ToDate);
            param.Add("@WorkItem_Id", objFilter.WorkItem_Id);
            param.Add("@Status", objFilter.Status);
            param.Add("@Description", objFilter.Description);
            param.Add("@PageIndex", objFilter.PageIndex);
            param.Add("@PageSize", objFilter.PageSize);
            return objSqlHelper.GetSingleDataList<TicketDetails>("SP_CP_GetTokenDetails_List", ref param);
        }


        /// <summary>
        /// Returns "rows#WorkItem_Id#Token_No" using the values the procedure writes back, or an
        /// empty string when ExecuteNonQuery reports no affected rows. A procedure that suppresses
        /// row counts returns -1, which also gives an empty string.
        /// </summary>
        public string SaveTicket(TicketDetails objFilter)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@Customer_Id", objFilter.Customer_Id);
            param.Add("@WorkItem_Id", objFilter.WorkItem_Id);
            param.Add("@Token_No", objFilter.Token_No);
            param.Add("@Date", objFilter.WI_date);
            param.Add("@Module_Id", objFilter.Module_Id);
            param.Add("@Version", objFilter.Version);
            param.Add("@Description", objFilter.WorkItem_Desc);
            param.Add("@Contact_Id", objFilter.Contact_Id);
            param.Add("@User_Name", objFilter.User_Name);
            param.Add("@Reported_By", objFilter.Reported_By);
            param.Add("@PID", objFilter.PID);
            param.Add("@Employee_Id", objFilter.Employee_Id);
            param.Add("@How_Reported", objFilter.How_Reported);
            param.Add("@Priority_Id", objFilter.Priority_Id);
            param.Add("@SCType_Id", objFilter.SCType_Id);
            param.Add("@Efforts_Assigned", objFilter.Efforts_Assigned);
            param.Add("@Target_Date ", objFilter.Target_Date);

            // The two lists are parallel, so each output name's size sits at the same position;
            // sizes apply only to outputs seeded with a string value.
            List<string> outparam = new List<string>();
            List<int> outparamSize = new List<int>();
            outparam.Add("@WorkItem_Id");
            outparam.Add("@Token_No");
            outparamSize.Add(2000);
            outparamSize.Add(2000);

            var retVal = objSqlHelper.ExecuteStoredProcedure("SP_CP_Token_InsertUpdate", ref param, outparam, outparamSize);
			string strRetVal = "";

			if (retVal>0) {
				// WorkItem_Id is converted to int, while Token_No is concatenated as returned. For
				// example, 1 row, id 57 and token "T-9" give "1#57#T-9".
				strRetVal = retVal+"#"+ System.Convert.ToInt32(param["@WorkItem_Id"]) + "#" + param["@Token_No"];
			}
			return strRetVal;
        }

        /// <summary>
        /// Returns eight lists in the fixed order token, comments, sign-off, escalation map,
        /// escalation history, documents, progress and assignment. Callers pick lists by this
        /// position, and the procedure must emit its result sets in the same order.
        /// </summary>
        public List<List<object>> GetTokenDetails_Single(TicketListSingleFilter objFilter)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@WorkItem_Id", objFilter.WorkItem_Id);
            param.Add("@Customer_Id", objFilter.Customer_Id);
            param.Add("@UserName", objFilter.UserName);
            param.Add("@Mode", objFilter.Mode);

            lst = new List<List<object>>();
            List<object> objToken = new List<object>();
            List<object> objComments = new List<object>();
            List<object> objSignoff = new List<object>();
            List<object> objEscalation = new List<object>();
            List<object> objescalationHistory = new List<object>();
            List<object> obDocument = new List<object>();
            List<object> objProgress = new List<object>();
            List<object> objAssignment = new List<object>();

            // These throwaway instances only tell SqlHelper which type to create for each result
            // set; they are removed before rows are added.
            objToken.Add(new TicketDetails());
            objComments.Add(new CommentDetails());
            objSignoff.Add(new SignOFFDetails());
            objEscalation.Add(new EscalationMap());
            objescalationHistory.Add(new EscalationDetails());
            obDocument.Add(new Document());
            objProgress.Add(new ProgressDetails());
            objAssignment.Add(new AssignMentDetails());

            

            lst.Add(objToken);
            lst.Add(objComments);
            lst.Add(objSignoff);
            lst.Add(objEscalation);
            lst.Add(objescalationHistory);
            lst.Add(obDocument);
            lst.Add(objProgress);
            lst.Add(objAssignment);

            objSqlHelper.GetMultipleDataList(ref lst, "SP_CP_GetTokenDetails_Single", ref param);
            return lst;
        }

        public string SaveAllComments(AllCommentsData objFilter)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@WorkItem_Id", objFilter.WorkItem_Id);
            param.Add("@Customer_Id", objFilter.Customer_Id);
            param.Add("@UserName", objFilter.UserName);
            param.Add("@Remark", objFilter.Remark);
            param.Add("@Comment_Id", 0);
            param.Add("@EmailID", objFilter.EmailID == null ? "" : objFilter.EmailID);

            List<string> outparam = new List<string>();
            List<int> outparamSize = new List<int>();

            outparam.Add("@EmailID");
            outparam.Add("@Comment_Id");
            outparamSize.Add(2000);
            outparamSize.Add(2000);

            var retVal = objSqlHelper.ExecuteStoredProcedure("SP_CP_Token_Comment", ref param, outparam, outparamSize);
			string strRetVal = "";

			if (retVal>0) {
				strRetVal = retVal+"#"+ param["@Comment_Id"] + "#" + param["@EmailID"];
			}
			return strRetVal;
        }
        public string SaveEscalation(EscalationData objFilter)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@WorkItem_Id", objFilter.WorkItem_Id);
            param.Add("@Customer_Id", objFilter.Customer_Id);
            param.Add("@UserName", objFilter.UserName);
            param.Add("@Remark", objFilter.Remark);
            param.Add("@Level_Id", objFilter.Level_Id);
            param.Add("@SRNO", 0);
            
            List<string> outparam = new List<string>();
            List<int> outparamSize = new List<int>();
            outparam.Add("@SRNO");
            outparamSize.Add(2000);

            var retVal = objSqlHelper.ExecuteStoredProcedure("SP_CP_Token_Escalate", ref param, outparam, outparamSize);
			string strRetVal = "";

			if (retVal>0) {
				strRetVal = retVal+"#"+ param["@SRNO"];
			}
			return strRetVal;
        }
        public string SaveSignoff(SignoffData objFilter)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@WorkItem_Id", objFilter.WorkItem_Id);
            param.Add("@Customer_Id", objFilter.Customer_Id);
            param.Add("@UserName", objFilter.UserName);
            param.Add("@Remark", objFilter.Remark);
            param.Add("@New_Status_Id", objFilter.New_Status_Id);
            param.Add("@Email_Id", objFilter.Email_Id == null ? "" : objFilter.Email_Id);
            param.Add("@Prpgress_Id", 0);

            List<string> outparam = new List<string>();
            List<int> outparamSize = new List<int>();
            outparam.Add("@Email_Id");
            outparam.Add("@Prpgress_Id");
            outparamSize.Add(2000);

            var retVal = objSqlHelper.ExecuteStoredProcedure("SP_CP_Token_SignOff", ref param, outparam, outparamSize);
			string strRetVal = "";

			if (retVal>0) {
				strRetVal = retVal+"#"+ param["@Email_Id"]+ "#" + param["@Prpgress_Id"] ;
			}
			return strRetVal;
        }
        /// <summary>
        /// Uses the same GUID parameter as GetAllModuleList and maps the rows onto Customer by
        /// column name.
        /// </summary>
        public List<Customer> GetCustomerDetails(int GUID)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@GUID", GUID);
            return objSqlHelper.GetSingleDataList<Customer>("SP_CP_GetCustomerDetails", ref param);
        }
        /// <summary>
        /// Deletes through SP_CP_Token_Delete and returns "rows#Email_Id", with the e-mail value
        /// written back by the procedure, or an empty string when no rows were affected.
        /// </summary>
        public string DeleteToken(FilterData objFilter)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@WorkItem_Id", objFilter.WorkItem_Id);
            param.Add("@Customer_Id", objFilter.Customer_Id);
            param.Add("@UserName", objFilter.UserName);
            param.Add("@Remark", objFilter.Remark);
            param.Add("@Email_Id", objFilter.Email_Id == null ? "" : objFilter.Email_Id);

            List<string> outparam = new List<string>();
            List<int> outparamSize = new List<int>();
            outparam.Add("@Email_Id");
            outparamSize.Add(2000);
            var retVal = objSqlHelper.ExecuteStoredProcedure("SP_CP_Token_Delete", ref param, outparam, outparamSize);
			string strRetVal = "";

			if (retVal>0) {
				strRetVal = retVal+"#"+ param["@Email_Id"];
			}
			return strRetVal;
        }
        /// <summary>
        /// Returns one TokenSummaryData per row of the procedure's first result set, filtered by
        /// customer and user name.
        /// </summary>
        public List<TokenSummaryData> GetTokenSummary(TokenSummaryFilter objFilter)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@Customer_Id", objFilter.Customer_Id);
            param.Add("@UserName", objFilter.UserName);
            return objSqlHelper.GetSingleDataList<TokenSummaryData>("SP_CP_GetTokenSummary", ref param);
        }
        /// <summary>
        /// An OpenCloseStatus of 0 selects the close procedure; any other value, including
        /// negatives, reopens the token. Both procedures take the same parameters and give the same
        /// "rows#Email_Id" result.
        /// </summary>
        public string CloseTicket(FilterData objFilter)
        {
			string spName="";
			if (objFilter.OpenCloseStatus == 0) {
				spName = "SP_CP_Token_Close";
			} else {
				spName = "SP_CP_Token_ReOpen";
			}


			
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@WorkItem_Id", objFilter.WorkItem_Id);
            param.Add("@Customer_Id", objFilter.Customer_Id);
            param.Add("@UserName", objFilter.UserName);
            param.Add("@Remark", objFilter.Remark == null ? "" : objFilter.Remark);
            param.Add("@Email_Id", objFilter.Email_Id == null ? "" : objFilter.Email_Id);

            List<string> outparam = new List<string>();
            List<int> outparamSize = new List<int>();
            outparam.Add("@Email_Id");
            outparamSize.Add(2000);
            var retVal = objSqlHelper.ExecuteStoredProcedure(spName, ref param, outparam, outparamSize);
			string strRetVal = "";

			if (retVal>0) {
				strRetVal = retVal+"#"+ param["@Email_Id"];
			}
			return strRetVal;
        }


        /// <summary>
        /// Returns the procedure's first result set, or null when it has no rows, so callers must
        /// check for null before reading the table.
        /// </summary>
        public System.Data.DataTable EmailTokenAlert(EmailFilters objFilter)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@WorkItem_Id", objFilter.WorkItem_Id);
            param.Add("@Process_Id", objFilter.Process_Id);
            param.Add("@Ref_Id", objFilter.Ref_Id);
            param.Add("@Email_From", objFilter.Email_From);
            param.Add("@UserName ", objFilter.UserName);
            return objSqlHelper.GetSingleResultSet("SP_CP_TokenAlert_Init", param);
        }
        /// <summary>
        /// Passes null for both output lists, so no parameter direction or size is changed and only
        /// the affected-row count comes back.
        /// </summary>
        public int TokenAlertUpdate(int ItemId, string Remark, string Username)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@Item_Id", ItemId);
            param.Add("@Remark", Remark);
            param.Add("@UserName", Username);
            return objSqlHelper.ExecuteStoredProcedure("SP_CP_TokenAlert_Update", ref param, null, null);
        }


        /// <summary>
        /// Returns two lists by position: module data first and contacts second, matching the order
        /// of the procedure's result sets.
        /// </summary>
        public List<List<object>> GetCP_GetMasters_Token(TicketMaster.CP_MasterDataFilter objFilter)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@WorkItem_Id", objFilter.WorkItem_Id);
            param.Add("@Customer_Id", objFilter.Customer_Id);

            lst = new List<List<object>>();
            List<object> objTSmoduleList = new List<object>();
            List<object> objContactList = new List<object>();

            objTSmoduleList.Add(new TicketMaster.ModuleDataList());
            objContactList.Add(new TicketMaster.ContactList());

            lst.Add(objTSmoduleList);
            lst.Add(objContactList);

            objSqlHelper.GetMultipleDataList(ref lst, "SP_CP_GetMasters_Token", ref param);
            return lst;
        }

        /// <summary>
        /// Returns one summary row object per record, with report name, host and sort choice passed
        /// through unchanged to the procedure.
        /// </summary>
        public List<WorkItemsSummaryReport> GetWorkItems_SummaryReport_List(WISummaryReportFilter objFilter)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@FromDate", objFilter.FromDate);
            param.Add("@ToDate", objFilter.ToDate);
            param.Add("@Customer_Id", objFilter.Customer_Id);
            param.Add("@Emp_Id", objFilter.Emp_Id);
            param.Add("@UserName", objFilter.UserName);
            param.Add("@HostName", objFilter.HostName);
            param.Add("@ReportName", objFilter.ReportName);
            param.Add("@Type", objFilter.Type);
            param.Add("@Sort_By", objFilter.Sort_By);
            return objSqlHelper.GetSingleDataList<WorkItemsSummaryReport>("SP_WEB_WorkItems_SummaryReport", ref param);
        }
        /// <summary>
        /// Narrows the summary report by module, SCType and status type; rows map onto
        /// WorkItemsSummaryReportDrillDown by column name.
        /// </summary>
        public List<WorkItemsSummaryReportDrillDown> GetWorkItems_SummaryReport_DrillDown_List(WISummaryReportDrillDownFilter objFilter)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@FromDate", objFilter.FromDate);
            param.Add("@ToDate", objFilter.ToDate);
            param.Add("@Customer_Id", objFilter.Customer_Id);
            param.Add("@Emp_Id", objFilter.Emp_Id);
            param.Add("@Module_Id", objFilter.Module_Id);
            param.Add("@SCType_Id", objFilter.SCType_Id);
            param.Add("@UserName", objFilter.UserName);
            param.Add("@HostName", objFilter.HostName);
            param.Add("@ReportName", objFilter.ReportName);
            param.Add("@StatusType", objFilter.StatusType);
            return objSqlHelper.GetSingleDataList<WorkItemsSummaryReportDrillDown>("SP_WEB_WorkItems_SummaryReport_DrillDown", ref param);
        }
        /// <summary>
        /// Reads timesheet rows for one employee and date, optionally narrowed by customer and
        /// module, through the 300-second reader path.
        /// </summary>
        public List<TimeSheetData> GetTimesheet(TimeSheetFilter objFilter)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();

            param.Add("@Employee_Id", objFilter.Employee_Id);
            param.Add("@Date", objFilter.Date);
            param.Add("@Customer_ID", objFilter.Customer_ID);
            param.Add("@Module_ID", objFilter.Module_Id);
            param.Add("@IS_GENERAL ", objFilter.IS_GENERAL);
            return objSqlHelper.GetSingleDataList<TimeSheetData>("SP_EP_GetTimesheet", ref param);

        }
        /// <summary>
        /// Converts the timesheet list to a DataTable and sends it as a single parameter. The empty
        /// output list leaves every direction unchanged, and this overload uses the default command
        /// timeout.
        /// </summary>
        public int SaveTimeSheet(TimesheetList objFilter)
        {
            ListToDataTable objLISTTOTABLE = new ListToDataTable();
            DataTable dtTimesheet = objLISTTOTABLE.ToDataTable(objFilter.lstTimesheet);

            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@TimeSheet", dtTimesheet);

            List<string> outparam = new List<string>();
            return objSqlHelper.ExecuteStoredProcedure("SP_EP_TimeSheet_Save", ref param, outparam);
        }
        /// <summary>
        /// Returns the affected-row count as text, or an empty string when the procedure reports
        /// zero or fewer rows. Null mobile and e-mail values are sent as empty strings.
        /// </summary>
        public string SendOTP(SendOTPFilter objFilter)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("@Customer_Id", objFilter.Customer_Id);
            param.Add("@Customer_Name", objFilter.Customer_Name);
            param.Add("@Mobile", objFilter.Mobile == null ? "" : objFilter.Mobile);
            param.Add("@Email", objFilter.Email == null ? "" : objFilter.Email);
            param.Add("@GUID", objFilter.GUID);

            var retVal = objSqlHelper.ExecuteStoredProcedure("SP_SendOTP", ref param, null, null);

			string strRetVal = "";

			if (retVal>0) {
				strRetVal = retVal.ToString();
			}
			return strRetVal;
        }
        public string VerifyOTP(VerifyOTPFilter objFilter)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();

            param.Add("@Customer_Id", objFilter.Customer_Id);
            param.Add("@Email_OTP", objFilter.Email_OTP == null ? "" : objFilter.Email_OTP);
            param.Add("@Mobile_OTP", objFilter.Mobile_OTP == null ? "" : objFilter.Mobile_OTP);
            // Seeding with an empty string makes @Message a string parameter, so it receives the
            // 2000-character size and can carry the returned text.
            param.Add("@Message", string.Empty);

            List<string> outparam = new List<string>();
            List<int> outparamSize = new List<int>();
            outparam.Add("@Message");
            outparamSize.Add(2000);

            objSqlHelper.ExecuteStoredProcedure("SP_VerifyOTP", ref param, outparam, outparamSize);
            return param["@Message"].ToString();
        }

    }
}
