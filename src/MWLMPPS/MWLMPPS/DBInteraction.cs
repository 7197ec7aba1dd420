/*
 * Exposes database access over query strings, Hashtable parameters and command types, returning a
 * success flag, a DataSet, a data reader or a scalar. No execute overload opens a connection or
 * runs its query; each returns a fixed result. ExecNonQuery yields true, while every ExecQuery,
 * ExecReader, ExecReaders and ExecScalar overload yields null. The overloads that take only a
 * query string forward to their two-argument form with a null parameter table. Callers must
 * therefore handle a null DataSet, reader or scalar.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Collections;
namespace MWLMPPS
{
    public class DBInteraction : IDisposable
    {
        #region Private Members  
        private OleDbConnection _connection = null;
        private String _connectionString = String.Empty;
        public String ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }
        #endregion

        #region Constructor
        public DBInteraction()
        {
            
        }
        public DBInteraction(String connectionString)
        {
        }
        #endregion
        #region Destructor
        public void Dispose()
        {
        }
        #endregion
        #region Public Methods
        private void OpenConnection(String connectionString)
        {
        }
        private void OpenConnection()
        {
        }
        private void CloseConnection()
        {
        }
        /// <summary>
        /// Returns true whatever queryString, htParameter or cmdType hold, so a caller always sees
        /// success.
        /// </summary>
        public Boolean ExecNonQuery(String queryString, Hashtable htParameter, CommandType cmdType)
        {
            Boolean blnData = true;
            return blnData;
        }
        public Boolean ExecNonQuery(IDbCommand command, String queryString, Hashtable htParameter, CommandType cmdType)
        {
            Boolean blnData = true;
            return blnData;
        }
        public DataSet ExecQuery(String queryString)
        {
            // Forwards with a null parameter table, so ExecQuery(q) gives the same null result as
            // ExecQuery(q, null).
            return ExecQuery(queryString, null);
        }
        public DataSet ExecQuery(String queryString, Hashtable htParameter)
        {
            // The result is null for any query and parameters; callers must null-check it before
            // reading tables.
            return null;
        }
        public DataSet ExecQuery(IDbCommand cmdData, String queryString, Hashtable htParameter)
        {
            return null;
        }
        public DataSet ExecQuery(String queryString, Hashtable htParameter, CommandType type)
        {
            return null;
        }
        public DataSet ExecQuery(IDbCommand cmdData, String queryString, Hashtable htParameter, CommandType type)
        {
            return null;
        }
        public System.Data.IDataReader ExecReader(String queryString, CommandBehavior cmdBehaviour)
        {
            // Every reader overload returns null, so a caller must check before calling Read on
            // the result.
            return null;
        }
        public System.Data.IDataReader ExecReader(String queryString, CommandBehavior cmdBehaviour, CommandType cmdType)
        {
            return null;
        }
        public System.Data.IDataReader ExecReader(String queryString, Hashtable htParameter, CommandBehavior cmdBehaviour, CommandType cmdType)
        {
            return null;
        }
        public System.Data.IDataReader ExecReaders(IDbCommand cmdData, String queryString, Hashtable htParameter, CommandType cmdType, CommandBehavior cmdBehaviour)
        {
            return null;
        }
        public Object ExecScalar(String qryData)
        {
            // Forwards with a null parameter table, so the result matches ExecScalar(q, null):
            // null.
            return ExecScalar(qryData, null);
        }
        public Object ExecScalar(String queryString, Hashtable htParameter)
        {
            return null;
        }
        public Object ExecScalar(IDbCommand cmdData, String queryString, Hashtable htParameter)
        {
            return null;
        }
        public Object ExecScalar(String queryString, Hashtable htParameter, CommandType cmdType)
        {
            return null;
        }
        public Object ExecScalar(IDbCommand cmdData, String queryString, Hashtable htParameter, CommandType cmdType)
        {
            return null;
        }
        #endregion

    }
}
