/*
 * Runs SQL Server stored procedures and either maps their rows onto objects or returns them as
 * DataSet or DataTable objects. Each public method opens the instance's connection if it is
 * closed, builds a StoredProcedure command from a name-to-value dictionary, and executes it. Where
 * output names are requested, it copies their values back into that same dictionary. It closes the
 * connection in a finally block. Rows are mapped to objects by matching each public property name
 * to a column name of the same name, so property names must mirror the procedure's column aliases.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using HighriseEntityFramework.ExtensionMethods;

namespace DataAccessLayer
{
    public class SqlHelper
    {
        /// <summary>
        /// Shared by every instance and read only in the constructor, so it must be assigned before
        /// any SqlHelper is created; changing it later does not affect existing instances.
        /// </summary>
        public static string strConnectionString;
        #region Constructor
        /// <summary>
        /// Created only when the static connection string was set at construction; otherwise it
        /// stays null, and the first conn.State access in any method throws NullReferenceException.
        /// </summary>
        SqlConnection conn;
        public SqlHelper()
        {
            if (strConnectionString != null)
            {
                conn = new SqlConnection(strConnectionString);
            }
        }
        #endregion
        #region GetDataList
        public List<T> GetSingleDataList<T>(string strSPName, ref Dictionary<string, object> @params, List<string> outParams = null)
        {
            SqlCommand cmd;
            SqlDataReader dr;
            List<T> objList;
            try
            {
                if (conn.State == ConnectionState.Closed)
                    conn.Open();
                cmd = conn.CreateCommand();
                cmd.CommandTimeout = 300;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = strSPName;
                if (@params != null)
                {
                    foreach (string str in @params.Keys)
                        cmd.Parameters.AddWithValue(str, @params[str]);
                    // Output directions are set only when @params is non-null, so a call with null
                    // parameters and a non-empty outParams fails later at the
                    // cmd.Parameters[outParam] lookup.
                    if (outParams != null)
                    {
                        foreach (SqlParameter param in cmd.Parameters)
                            if (outParams.Contains(param.ParameterName))
                                param.Direction = ParameterDirection.InputOutput;
                    }
                }

                dr = cmd.ExecuteReader();
                objList = ReaderToList<T>(dr);
                // Output values arrive after the last result set, so they are set once the reader
                // is closed.
                dr.Close();
                if (outParams != null)
                {
                    foreach (string outParam in outParams)
                        @params[outParam] = cmd.Parameters[outParam].Value;
                }
            }
            finally
            {
                conn.Close();
            }
            return objList;
        }
        /// <summary>
        /// Fills the caller's lists in place, one per result set in order. Each inner list must
        /// arrive holding exactly one prototype object whose runtime type decides what its rows
        /// become; ReaderToMultipleList replaces that prototype with the mapped rows.
        /// </summary>
        public void GetMultipleDataList(ref List<List<object>> objList, string strSPName, ref Dictionary<string, object> @params, List<string> outParams = null)
        {
            try
            {
                if (conn.State == ConnectionState.Closed)
                    conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                // Uses a shorter 120-second limit than the 300 seconds used by the other reader
                // methods.
                cmd.CommandTimeout = 120;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = strSPName;
                if (@params != null)
                {
                    foreach (string str in @params.Keys)
                        cmd.Parameters.AddWithValue(str, @params[str]);
                    if (outParams != null)
                    {
                        foreach (SqlParameter param in cmd.Parameters)
                            if (outParams.Contains(param.ParameterName))
                                param.Direction = ParameterDirection.InputOutput;
                    }
                }

                {
                    
                    SqlDataReader dr = cmd.ExecuteReader();
                    // Pairs lists with result sets by position: the first list takes the first
                    // result set, the second list the second, and so on, so list order must match
                    // the procedure's SELECT order.
                    foreach (List<object> objoutput in objList)
                    {
                        ReaderToMultipleList(dr, objoutput);
                        dr.NextResult();
                    }
                    dr.Close();
                    if (outParams != null)
                    {
                        foreach (string outParam in outParams)
                            @params[outParam] = cmd.Parameters[outParam].Value;
                    }
                }
            }
            finally
            {
                conn.Close();
            }
        }
        /// <summary>
        /// Creates one T per row through its public parameterless constructor and copies every
        /// column whose name matches a property. A missing column raises IndexOutOfRangeException,
        /// which is swallowed so the property keeps its default value. A type mismatch in SetValue
        /// is not caught and ends the call.
        /// </summary>
        private List<T> ReaderToList<T>(IDataReader dr)
        {
            List<T> lstObj = new List<T>();
            while (dr.Read())
            {
                T currentB = Activator.CreateInstance<T>();
                foreach (var property in currentB.GetType().GetProperties())
                {
                    try
                    {
                        // NULL columns are skipped, so the property keeps whatever the constructor
                        // gave it rather than being reset.
                        if (!Equals(dr[property.Name], DBNull.Value))
                            property.SetValue(currentB, dr[property.Name], null);
                    }
                    catch (IndexOutOfRangeException)
                    {
                    }
                }
                lstObj.Add(currentB);
            }
            // A second result set is treated as a paging total: its first row's first column is
            // converted to int and attached to the list. For example, a page of 10 rows followed
            // by a single row holding 250 yields a 10-item list carrying a total of 250.
            if (dr.NextResult())
            {
                dr.Read();
                lstObj.setTotalRecordCount(Convert.ToInt32(dr[0]));
            }

            return lstObj;
        }
        #endregion
        #region GetResultSet
        /// <summary>
        /// Returns every result set as a table of one DataSet, or null when the procedure produced
        /// no result set at all, so callers must test for null.
        /// </summary>
        public DataSet GetMultipleResultSets(string strSqlSPName, Dictionary<string, object> @params)
        {
            SqlCommand cmd;
            SqlDataAdapter da = null;
            DataSet ds = null;
            try
            {
                if (conn.State == ConnectionState.Closed)
                    conn.Open();
                cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = strSqlSPName;
                cmd.CommandTimeout = 300;
                if (@params != null)
                {
                    foreach (string str in @params.Keys)
                        cmd.Parameters.AddWithValue(str, @params[str]);
                }
                ds = new DataSet();
                da = new SqlDataAdapter(cmd);
                da.Fill(ds);
                if (ds != null && ds.Tables.Count > 0)
                    return ds;
                else
                    return null;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                conn.Close();
            }
        }
        /// <summary>
        /// Returns only the first result set, and returns null rather than an empty table when it
        /// has zero rows, even if columns were returned.
        /// </summary>
        public DataTable GetSingleResultSet(string strSqlSPName, Dictionary<string, object> @params)
        {
            SqlCommand cmd;
            SqlDataAdapter da = null;
            DataTable dt = null;
            try
            {
                if (conn.State == ConnectionState.Closed)
                    conn.Open();
                cmd = conn.CreateCommand();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = strSqlSPName;
                cmd.CommandTimeout = 300;
                if (@params != null)
                {
                    foreach (string str in @params.Keys)
                        cmd.Parameters.AddWithValue(str, @params[str]);
                }
                dt = new DataTable();
                da = new SqlDataAdapter(cmd);
                da.Fill(dt);
                if (dt != null && dt.Rows.Count > 0)
                    return dt;
                else
                    return null;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                conn.Close();
            }
        }
        #endregion
        #region ExecuteQuery
        public int ExecuteStoredProcedure(string strSPName, ref Dictionary<string, object> @params, List<string> outParams)
        {
            SqlCommand objCmd = null;
            int iresult = 0;
            
            try
            {
                if (conn.State == ConnectionState.Closed)
                    conn.Open();
                objCmd = conn.CreateCommand();
                objCmd.CommandType = CommandType.StoredProcedure;
                objCmd.CommandText = strSPName;
                if (@params != null)
                {
                    foreach (String str in @params.Keys)
                        objCmd.Parameters.AddWithValue(str, @params[str]);


                    if (outParams != null)
                    {
                        foreach (SqlParameter param in objCmd.Parameters)
                            if (outParams.Contains(param.ParameterName))
                                param.Direction = ParameterDirection.InputOutput;
                    }
                }
                iresult = objCmd.ExecuteNonQuery();
                if (outParams != null)
                {
                    foreach (string outParam in outParams)
                        @params[outParam] = objCmd.Parameters[outParam].Value;
                }
                return iresult;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                conn.Close();

            }
        }
        /// <summary>
        /// Differs from the other overload by a 300-second timeout and by outParamsSize, a list
        /// parallel to outParams that gives the buffer size for string outputs.
        /// </summary>
        public int ExecuteStoredProcedure(string strSPName, ref Dictionary<string, object> @params, List<string> outParams, List<int> outParamsSize)
        {
            SqlCommand objCmd;
            try
            {
                if (conn.State == ConnectionState.Closed)
                    conn.Open();
                objCmd = conn.CreateCommand();
                objCmd.CommandType = CommandType.StoredProcedure;
                objCmd.CommandText = strSPName;
                objCmd.CommandTimeout = 300;
                if (@params != null)
                {

                    foreach (String str in @params.Keys)
                        objCmd.Parameters.AddWithValue(str, @params[str]);


                    if (outParams != null)
                    {
                        var index = 0;
                        foreach (SqlParameter param in objCmd.Parameters)
                            if (outParams.Contains(param.ParameterName))
                            {
                                param.Direction = ParameterDirection.InputOutput;
                                // AddWithValue infers DbType from the value, so only parameters
                                // seeded with a string get an explicit Size; numeric outputs never
                                // read outParamsSize.
                                if (param.DbType == DbType.String)
                                {
                                    // Maps by position in outParams, not in the command. For
                                    // example, with outParams ["@EmailID", "@Comment_Id"] and
                                    // sizes [2000, 2000], @EmailID (a string) gets index 0 and
                                    // Size 2000.
                                    index = outParams.IndexOf(param.ParameterName);
                                    param.Size = outParamsSize[index];
                                }
                            }
                    }
                }
                int iresult = objCmd.ExecuteNonQuery();
                if (outParams != null)
                {
                    foreach (string outParam in outParams)
                        @params[outParam] = objCmd.Parameters[outParam].Value;
                }
                return iresult;
            }
            finally
            {
                conn.Close();

            }
        }
        /// <summary>
        /// Returns the same list it was given, after swapping the prototype for mapped rows. An
        /// empty list makes lstObj[0] throw ArgumentOutOfRangeException.
        /// </summary>
        private List<object> ReaderToMultipleList(IDataReader dr, List<object> lstObj)
        {
            // default type will be the first object type of the list<object> , which matbe assigned for each enumeration
            var type = lstObj[0].GetType();
            // Removing the prototype first leaves only real rows, so a result set with no rows
            // leaves the list empty.
            lstObj.RemoveAt(0);
            while (dr.Read())
            {
                var currentB = Activator.CreateInstance(type);
                foreach (var property in currentB.GetType().GetProperties())
                {
                    try
                    {
                        if (!Equals(dr[property.Name], DBNull.Value))
                            property.SetValue(currentB, dr[property.Name], null);
                    }
                    catch (IndexOutOfRangeException)
                    {
                    }
                }
                lstObj.Add(currentB);
            }
            return lstObj;


        }
        #endregion
    }
}
