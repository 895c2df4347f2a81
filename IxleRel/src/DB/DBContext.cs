/*
 * Static data access over SQL Server for an application that keeps named SQL queries in the AO
 * schema, along with their variables, input controls and per-operator permissions, and runs those
 * queries inside a transaction. It also reads operator, session and company data from CDN tables.
 * State is shared through two static connection strings, and CheckConnectionString must fill them
 * before anything else runs. The global call sets up the dedicated login; the other call sets up
 * caller-supplied credentials. The data methods open a fresh connection from one of these strings,
 * run one command and close it in finally. CreateOrUpdateDatabaseStructures and RunQuery use the
 * caller-supplied string, while the other data methods use the dedicated login. Failures are
 * logged through NLog and become default results such as null, an empty list, 0, -1 or false, so
 * callers must check returned values instead of catching exceptions.
 */
using Valdavan.License;
using IxleRel.Controllers;
using IxleRel.DB.Models;
using IxleRel.Enums;
using IxleRel.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows;

namespace IxleRel.DB
{
    /// <summary>
    /// Has no instance state. Every member shares the static connection strings, so a later
    /// CheckConnectionString call changes the target of every following call on any thread.
    /// </summary>
    public class DBContext
	{
		#region Fields

		/// <summary>
		/// Connection string for the dedicated ValdavanUserExcel2SQL login.
		/// CheckConnectionString(global: true) sets it. GetOpenSqlConnection uses it by default.
		/// </summary>
		private static string ConnectionString { get; set; }

		/// <summary>
		/// Built from the server, database, user and password given to
		/// CheckConnectionString(global: false). CreateOrUpdateDatabaseStructures and RunQuery open
		/// connections with it, so those two run under the caller's own login rather than the
		/// dedicated one. It stays null until that call has been made.
		/// </summary>
		private static string ConnectionStringToExcelOperations { get; set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Tworzy lub aktualizuje obiekty bazodanowe oraz konto ValdavanUserExcel2SQL
		/// </summary>
		public static bool CreateOrUpdateDatabaseStructures()
		{
			// Holds the batch being executed so the catch can log which one failed. It stays empty
			// if opening the connection fails before the first batch.
			string query = "";
			bool result = false;
			// T-SQL setup script made of batches separated by lines holding only GO, which
			// SqlCommand cannot execute as a separator, so the text is split below. Each table is
			// guarded by an OBJECT_ID check and each procedure is dropped and recreated. Running
			// the script again on an existing database therefore leaves tables and data in place
			// and reapplies the login password, role membership, procedures, grants and the ProApp
			// version. The declarations at the top are commented out because @ApplicationCode,
			// @ApplicationName and @CurrentAppVersion arrive as command parameters.
			string createScripts = @"--declare @ApplicationCode varchar(50);
--declare @ApplicationName varchar(100);
--declare @CurrentAppVersion varchar(20);

IF NOT EXISTS (SELECT * FROM sys.schemas WHERE name = 'AO')
BEGIN
	EXEC ('CREATE SCHEMA AO AUTHORIZATION CDN;');
END

IF EXISTS (SELECT * FROM master.sys.server_principals WHERE type = 'S' AND name = 'ValdavanUserExcel2SQL')
BEGIN
	ALTER LOGIN ValdavanUserExcel2SQL WITH PASSWORD = 'DB_PASSWORD_PLACEHOLDER';
END
ELSE
BEGIN
	CREATE LOGIN ValdavanUserExcel2SQL WITH PASSWORD = 'DB_PASSWORD_PLACEHOLDER';
END

IF NOT EXISTS (SELECT [name]
			   FROM [sys].[database_principals]
			   WHERE [type] = N'S' AND [name] = N'ValdavanUserExcel2SQL')
begin
	CREATE USER ValdavanUserExcel2SQL FOR LOGIN ValdavanUserExcel2SQL;
end
EXEC sp_AddRoleMember 'CDNRaport', 'ValdavanUserExcel2SQL';
EXEC sp_change_users_login 'Auto_Fix', 'ValdavanUserExcel2SQL' --w przypadku problemów

if OBJECT_ID (N'AO.ProApp', N'U') IS NULL
begin
	CREATE TABLE [AO].[ProApp](
		[PrA_ID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
		[PrA_ApplicationCode] [varchar](50) NOT NULL,
		[PrA_ApplicationName] [varchar](100) NOT NULL,
		[PrA_ApplicationKey] [varchar](250) NULL,
		[PrA_CurrentAppVersion] [varchar](20) NOT NULL)
end

if OBJECT_ID (N'AO.ProLog', N'U') IS NULL
begin
	CREATE TABLE AO.ProLog
	(    
		[ID] [int] IDENTITY(1,1) NOT NULL,    
		[Data] [datetime] NULL,    
		[NazwaAplikacji] [varchar](40) NULL,    
		[SPID] [int] NULL,    
		[KomunikatTyp] [int] NULL,
		[KomunikatTresc] [varchar](512) NULL,
		[KomunikatSzczegoly] [varchar](512) NULL,
		[KomunikatNR] [int] NULL,
		[Wersja] [varchar](10) NULL
	) 
end

if OBJECT_ID (N'AO.ProAppConfig', N'U') IS NULL
begin
	CREATE TABLE [AO].[ProAppConfig](
		[PaC_ID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
		[PaC_ApplicationID] [int] NOT NULL,
		[PaC_Key] [varchar](100) NOT NULL,
		[PaC_Value] [varchar](1000) NOT NULL
	)

	ALTER TABLE [AO].[ProAppConfig]  WITH CHECK ADD  CONSTRAINT [FK_ProAppConfig_ProApp] FOREIGN KEY([PaC_ApplicationID])
	REFERENCES [AO].[ProApp] ([PrA_ID]);

	ALTER TABLE [AO].[ProAppConfig] CHECK CONSTRAINT [FK_ProAppConfig_ProApp];
end

if OBJECT_ID (N'AO.Excel2SQLQuery', N'U') IS NULL
begin
	CREATE TABLE [AO].[Excel2SQLQuery](
	[EsQ_ID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[EsQ_Name] [varchar](50) NOT NULL,
	[EsQ_IsActive] [bit] NOT NULL,
	[EsQ_QueryString] [nvarchar](max) NOT NULL,
	[EsQ_LastChangeDate] [datetime] NOT NULL,
	[EsQ_LastChangeOperatorID] [int] NOT NULL,
	[EsQ_CreatedDate] [datetime] NOT NULL,
	[EsQ_CreatedOperatorID] [int] NOT NULL,
	[EsQ_IsDeleted] [bit] NOT NULL,
	[EsQ_PermissionType] [int] NOT NULL,
	)

	ALTER TABLE [AO].[Excel2SQLQuery] ADD  CONSTRAINT [DF_Excel2SQLQuery_EsQ_IsActive]  DEFAULT ((0)) FOR [EsQ_IsActive];
	ALTER TABLE [AO].[Excel2SQLQuery] ADD  CONSTRAINT [DF_Excel2SQLQuery_EsQ_LastChangeDate]  DEFAULT (getdate()) FOR [EsQ_LastChangeDate];
	ALTER TABLE [AO].[Excel2SQLQuery] ADD  CONSTRAINT [DF_Excel2SQLQuery_EsQ_CreatedDate]  DEFAULT (getdate()) FOR [EsQ_CreatedDate];
	ALTER TABLE [AO].[Excel2SQLQuery] ADD  CONSTRAINT [DF_Excel2SQLQuery_EsQ_IsDeleted]  DEFAULT ((0)) FOR [EsQ_IsDeleted];
	ALTER TABLE [AO].[Excel2SQLQuery] ADD  CONSTRAINT [DF_Excel2SQLQuery_EsQ_PermissionType]  DEFAULT ((1)) FOR [EsQ_PermissionType];
end

if OBJECT_ID (N'AO.Excel2SQLQueryPermission', N'U') IS NULL
begin
	CREATE TABLE [AO].[Excel2SQLQueryPermission](
	[EqP_ID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[EqP_EsQID] [int] NOT NULL,
	[EqP_OperatorID] [int] NOT NULL,
	[EqP_PermissionType] [int] NOT NULL,
	)
	
	ALTER TABLE [AO].[Excel2SQLQueryPermission]  WITH CHECK ADD  CONSTRAINT [FK_Excel2SQLQueryPermission_Excel2SQLQuery] FOREIGN KEY([EqP_EsQID])
	REFERENCES [AO].[Excel2SQLQuery] ([EsQ_ID]);
	ALTER TABLE [AO].[Excel2SQLQueryPermission] CHECK CONSTRAINT [FK_Excel2SQLQueryPermission_Excel2SQLQuery];
end

if OBJECT_ID (N'AO.Excel2SQLQueryVariable', N'U') IS NULL
begin
	CREATE TABLE [AO].[Excel2SQLQueryVariable](
	[SqV_ID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[SqV_EsQID] [int] NOT NULL,
	[SqV_VariableName] [varchar](150) NOT NULL,
	[SqV_MappingColumn] [varchar](200) NOT NULL,
	[SqV_VariableType] [int] NOT NULL,
	[SqV_IsNullableValue] [bit] NOT NULL,
	)
	
	ALTER TABLE [AO].Excel2SQLQueryVariable  WITH CHECK ADD  CONSTRAINT [FK_Excel2SQLQueryVariable_Excel2SQLQuery] FOREIGN KEY([SqV_EsQID])
	REFERENCES [AO].[Excel2SQLQuery] ([EsQ_ID]);
end

if OBJECT_ID (N'AO.Excel2SQLQueryControl', N'U') IS NULL
begin
	CREATE TABLE [AO].[Excel2SQLQueryControl](
	[SqC_ID] [int] IDENTITY(1,1) NOT NULL,
	[SqC_EsQID] [int] NOT NULL,
	[SqC_TypeID] [int] NOT NULL,
	[SqC_Name] [nvarchar](200) NOT NULL,
	[SqC_DisplayText] [nvarchar](200) NOT NULL,
	[SqC_InitQuery] [nvarchar](max) NULL,
	[SqC_DefaultValueQuery] [nvarchar](max) NULL,
	[SqC_OrdinalNumber] [int] NOT NULL,
	 CONSTRAINT [PK_Excel2SQLQueryControl] PRIMARY KEY CLUSTERED 
	(
		[SqC_ID] ASC
	)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
	) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]

	ALTER TABLE [AO].[Excel2SQLQueryControl]  WITH CHECK ADD  CONSTRAINT [FK_Excel2SQLQueryControl_Excel2SQLQuery] FOREIGN KEY([SqC_EsQID])
	REFERENCES [AO].[Excel2SQLQuery] ([EsQ_ID])

	ALTER TABLE [AO].[Excel2SQLQueryControl] CHECK CONSTRAINT [FK_Excel2SQLQueryControl_Excel2SQLQuery]
end


if not exists (select 1
			   from AO.ProApp
			   where PrA_ApplicationCode = @ApplicationCode)
begin
	insert into AO.ProApp (PrA_ApplicationCode, PrA_ApplicationName, PrA_CurrentAppVersion)
		   values (@ApplicationCode, @ApplicationName, @CurrentAppVersion);
end else
begin
	update AO.ProApp set PrA_CurrentAppVersion = @CurrentAppVersion
	where PrA_ApplicationCode = @ApplicationCode;
end

GO


IF OBJECT_ID('[AO].[Excel2SQLGetAvaliableQueries]', 'P') IS NOT NULL
	DROP PROCEDURE [AO].[Excel2SQLGetAvaliableQueries]

GO


-- =============================================
-- Author:		Jan Kowalski
-- Create date: 11.08.2022
-- Description:	Pobranie dostępnych typów zapytań
-- =============================================
CREATE PROCEDURE [AO].[Excel2SQLGetAvaliableQueries] @OperatorID int
AS
BEGIN
	SET NOCOUNT ON;
	
	declare @DynamicSQL nvarchar(MAX) = '';

	set @DynamicSQL = @DynamicSQL + 'select EsQ_ID, EsQ_Name, EsQ_IsActive, EsQ_QueryString, ' + CHAR(13);
	set @DynamicSQL = @DynamicSQL + '		EsQ_LastChangeDate, EsQ_LastChangeOperatorID, ' + CHAR(13);
	set @DynamicSQL = @DynamicSQL + '		EsQ_CreatedDate, EsQ_CreatedOperatorID, EsQ_PermissionType' + CHAR(13);
	set @DynamicSQL = @DynamicSQL + 'from AO.Excel2SQLQuery Q' + CHAR(13);
	set @DynamicSQL = @DynamicSQL + 'where EsQ_IsDeleted = 0 ' + CHAR(13);

	if not exists (select 1
				   from CDN.OpeKarty
				   where Ope_GIDNumer = @OperatorID
						 and Ope_Administrator = 1)
	begin
		set @DynamicSQL = @DynamicSQL + ' and EsQ_IsActive = 1 ' + CHAR(13);
		set @DynamicSQL = @DynamicSQL + ' and (EsQ_PermissionType = 1 ' + CHAR(13);
		
		set @DynamicSQL = @DynamicSQL + '	   or (EsQ_PermissionType = 2 and exists (select 1 ' + CHAR(13);
		set @DynamicSQL = @DynamicSQL + '											  from AO.Excel2SQLQueryPermission P' + CHAR(13);
		set @DynamicSQL = @DynamicSQL + '											  where P.EqP_EsQID = Q.EsQ_ID  ' + CHAR(13);
		set @DynamicSQL = @DynamicSQL + '												    and P.EqP_PermissionType = 2 ' + CHAR(13);
		set @DynamicSQL = @DynamicSQL + '												    and P.EqP_OperatorID = @OpeID))  ' + CHAR(13);

		set @DynamicSQL = @DynamicSQL + '	   or (EsQ_PermissionType = 3 and not exists (select 1 ' + CHAR(13);
		set @DynamicSQL = @DynamicSQL + '												  from AO.Excel2SQLQueryPermission P' + CHAR(13);
		set @DynamicSQL = @DynamicSQL + '												  where P.EqP_EsQID = Q.EsQ_ID  ' + CHAR(13);
		set @DynamicSQL = @DynamicSQL + '												        and P.EqP_PermissionType = 3 ' + CHAR(13);
		set @DynamicSQL = @DynamicSQL + '														and P.EqP_OperatorID = @OpeID)))  ' + CHAR(13);
	end



	declare @ParmDefinition nvarchar(200) = N'@OpeID int'; 
	exec sp_executesql @DynamicSQL, @ParmDefinition, @OpeID = @OperatorID;
END


GO


IF OBJECT_ID('[AO].[ProAppConfigGet]', 'P') IS NOT NULL
	DROP PROCEDURE [AO].[ProAppConfigGet]

GO

-- =============================================
-- Author:		Jan Kowalski
-- Create date: 15.08.2022
-- Description:	Zapisuje dane do konfiguracji
-- =============================================
CREATE PROCEDURE [AO].[ProAppConfigGet] @AppCode varchar(50), @Key varchar(100)
AS
BEGIN
	SET NOCOUNT ON;
	declare @AppID int = null;
	select @AppID = PrA_ID
	from AO.ProApp
	where PrA_ApplicationCode = @AppCode;

	if @AppID is null
		RETURN;

	select PaC_ID, PaC_ApplicationID, PaC_Key, PaC_Value
	from AO.ProAppConfig
	where PaC_ApplicationID = @AppID
		  and PaC_Key = ISNULL(@Key, PaC_Key);
END



GO


IF OBJECT_ID('[AO].[ProAppConfigAdd]', 'P') IS NOT NULL
	DROP PROCEDURE [AO].[ProAppConfigAdd]

GO

-- =============================================
-- Author:		Jan Kowalski
-- Create date: 11.08.2022
-- Description:	Zapisuje dane do konfiguracji
-- =============================================
CREATE PROCEDURE [AO].[ProAppConfigAdd] @AppCode varchar(50), @Key varchar(100), @Value varchar(1000)
AS
BEGIN
	SET NOCOUNT ON;
	declare @AppID int = null;
	select @AppID = PrA_ID
	from AO.ProApp
	where PrA_ApplicationCode = @AppCode;

	if @AppID is null
		RETURN;

	if exists (select 1
			   from AO.ProAppConfig
			   where PaC_ApplicationID = @AppID
			   and PaC_Key = @Key)
	begin
		update AO.ProAppConfig set PaC_Value = @Value
		where PaC_ApplicationID = @AppID
		and PaC_Key = @Key;
	end else
	begin
		insert into AO.ProAppConfig (PaC_ApplicationID, PaC_Key, PaC_Value)
			   values (@AppID, @Key, @Value);
	end
END

GO


IF OBJECT_ID('AO.LTN', 'P') IS NOT NULL
	DROP PROCEDURE [AO].[LTN]

GO

CREATE PROCEDURE [AO].[LTN] @date DATETIME,
	@name VARCHAR(40), 
	@spid INT, 
	@kom INT, 
	@tresc VARCHAR(512), 
	@szcz VARCHAR(512),
	@nr INT, 
	@ver VARCHAR(10)
AS
BEGIN
	SET NOCOUNT ON;
	INSERT INTO 
		AO.ProLog
		(Data, NazwaAplikacji, SPID, KomunikatTyp, KomunikatTresc, KomunikatSzczegoly, KomunikatNR, Wersja) 
	VALUES 
		(@date, @name, @spid, @kom, @tresc, @szcz, @nr, @ver)
END

GO


--GRANTs:
GRANT SELECT, INSERT, UPDATE, DELETE ON AO.ProApp TO ValdavanUserExcel2SQL;
GRANT SELECT, INSERT, UPDATE, DELETE ON AO.ProAppConfig TO ValdavanUserExcel2SQL;
GRANT SELECT, INSERT, UPDATE, DELETE ON AO.Excel2SQLQuery TO ValdavanUserExcel2SQL;
GRANT SELECT, INSERT, UPDATE, DELETE ON AO.Excel2SQLQueryPermission TO ValdavanUserExcel2SQL;
GRANT SELECT, INSERT, UPDATE, DELETE ON AO.Excel2SQLQueryVariable TO ValdavanUserExcel2SQL;
GRANT SELECT, INSERT, UPDATE, DELETE ON AO.ProLog TO ValdavanUserExcel2SQL;
GRANT SELECT, INSERT, UPDATE, DELETE ON AO.Excel2SQLQueryControl TO ValdavanUserExcel2SQL;

GRANT EXECUTE ON SCHEMA::[AO] TO [ValdavanUserExcel2SQL]
GRANT INSERT ON SCHEMA::[AO] TO [ValdavanUserExcel2SQL]
GRANT SELECT ON SCHEMA::[AO] TO [ValdavanUserExcel2SQL]
GRANT UPDATE ON SCHEMA::[AO] TO [ValdavanUserExcel2SQL]
GRANT DELETE ON SCHEMA::[AO] TO [ValdavanUserExcel2SQL]

GRANT EXECUTE ON AO.ProAppConfigGet TO ValdavanUserExcel2SQL;
GRANT EXECUTE ON AO.ProAppConfigAdd TO ValdavanUserExcel2SQL;
GRANT EXECUTE ON AO.Excel2SQLGetAvaliableQueries TO ValdavanUserExcel2SQL;
GRANT EXECUTE ON [AO].[LTN] TO ValdavanUserExcel2SQL;";

			// Declared outside the try so the finally block can close whatever connection was
			// opened, even when a batch fails.
			SqlConnection conn = null;
			try
			{
				// The schema, login and grants are created through the user-supplied login, not
				// the ValdavanUserExcel2SQL account, which does not exist yet at this point.
				conn = GetOpenSqlConnection(standardConnString: false);
				// The command is created with the whole script, but CommandText is replaced by one
				// batch before each execution in the loop.
				SqlCommand cmd = new SqlCommand(createScripts, conn);
				cmd.CommandType = CommandType.Text;
				// CommandTimeout is in seconds, so each batch may run for up to 30000 seconds
				// before the client gives up.
				cmd.CommandTimeout = 30000;
				// A batch boundary is the word GO alone between two line breaks, exactly as the
				// line breaks are stored in this source. RemoveEmptyEntries drops empty pieces, so
				// blank text between separators is never sent.
				string[] querys = createScripts.Split(new string[] { @"
GO
" }, StringSplitOptions.RemoveEmptyEntries);
				// The three parameters are added once and travel with every batch. Batches that
				// never reference them run unchanged, while the first batch needs them for the
				// ProApp insert or the version update.
				cmd.Parameters.Add("ApplicationCode", SqlDbType.VarChar).Value = AppStateGlobal.AppCode;
				cmd.Parameters.Add("ApplicationName", SqlDbType.VarChar).Value = AppStateGlobal.FullAppName;
				cmd.Parameters.Add("CurrentAppVersion", SqlDbType.VarChar).Value = AppStateGlobal.AppVersion;
				foreach (string item in querys)
				{
					query = item;
					// The test runs on the upper-cased text, so any casing of CREATE PROCEDURE or
					// CREATE FUNCTION matches. Such a batch is run through EXEC('...') as dynamic
					// SQL, with every single quote doubled. Doubling keeps literals in the body,
					// such as ' and EsQ_IsActive = 1 ', intact inside the outer string literal.
					if (item.ToUpper().Contains("CREATE PROCEDURE") || item.ToUpper().Contains("CREATE FUNCTION"))
					{
						cmd.CommandText = $"EXEC ('{item.Replace("'", "''")}')";
					}
					else
					{
						cmd.CommandText = item;
					}
					// No transaction spans the batches. A failure stops the loop but leaves the
					// earlier batches applied, and a later rerun continues safely because each
					// step checks for existing objects.
					cmd.ExecuteNonQuery();
				}
				// Reached only when every batch has executed without an exception.
				result = true;
			}
			catch (Exception ex)
			{
				result = false;
				// query is the failing batch. The password literal is replaced with *** before the
				// text reaches the log.
				LogError(ex, additionalInfo: $"Błąd podczas tworzenia obiektów bazodanowych, błąd podczas wykonywania zapytania: {query.Replace("DB_PASSWORD_PLACEHOLDER", "***")}");
			}
			finally
			{
				// Runs on success and failure alike; it tolerates a null or unopened connection.
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}

		/// <summary>
		/// Sprawdza połączenie do bazy przy użyci nowych stringów połączeniowych
		/// </summary>
		/// <param name="global">Czy to connection string używany globalnie</param>
		public static bool CheckConnectionString(string serverName, string databaseName, bool global = true, string userName = "", string password = "")
		{
			// Stays false unless a connection actually opens with the newly built string.
			bool result = false;

			// The static string is assigned before the connection test, so it keeps the new value
			// even when the test below fails.
			if (global)
			{
				// The dedicated login has fixed credentials here, so userName and password are
				// ignored when global is true.
				ConnectionString = $"Data Source={serverName};Initial Catalog={databaseName};" +
							$"Persist Security Info=True;User ID=ValdavanUserExcel2SQL;Password=DB_PASSWORD_PLACEHOLDER";
			}
			else
			{
				// SqlConnectionStringBuilder quotes values as needed, so a user name or password
				// containing ; or = stays a single value in the resulting string.
				ConnectionStringToExcelOperations = new SqlConnectionStringBuilder { DataSource = serverName, InitialCatalog = databaseName,
							PersistSecurityInfo = true, UserID = userName, Password = password }.ConnectionString;
			}

			SqlConnection conn = null;
			try
			{
				if (global)
				{
					conn = new SqlConnection(ConnectionString);
				}
				else
				{
					conn = new SqlConnection(ConnectionStringToExcelOperations);
				}

				// A freshly constructed connection is always Closed, so Open runs every time;
				// whether it succeeds is the whole test.
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}

				// Set before the logging block so that a failure in NLog setup cannot turn a
				// working connection into a false result.
				result = true;

				//logowanie przez Valdavan
				if (global)
				{
					// NLog setup is best effort. Any exception here, including one from a
					// configuration that is not loaded, is swallowed and result stays true.
					try
					{
						// Stores the connection string in NLog's global diagnostics context under
						// valdavanConnectionString, where layouts in the NLog configuration can
						// read it.
						NLog.GlobalDiagnosticsContext.Set("valdavanConnectionString", ConnectionString);
						// GetADOConnectionFromCurrentSession opens its own connection with
						// ConnectionString, so this only works because ConnectionString was
						// assigned above. It yields 0 when the session row is missing or the
						// lookup fails.
						NLog.LogManager.Configuration.Variables["SPID"] =
							GetADOConnectionFromCurrentSession(APIHelper.SessionID).ToString();
						NLog.LogManager.Configuration.Variables["AppVersion"] = AppStateGlobal.AppVersion;
						// KomunikatNumer and KomunikatTyp are both 1 just for the Info entry
						// written next; KomunikatTyp is switched afterwards.
						NLog.LogManager.Configuration.Variables["KomunikatNumer"] = "1";
						NLog.LogManager.Configuration.Variables["KomunikatTyp"] = "1";
						// Writes the session id and the current user name as the first log entry
						// of the session.
						NLog.LogManager.GetCurrentClassLogger().Info($"Sesja: {APIHelper.SessionID} użytkownik {APIHelper.XLUserName}.");
						NLog.LogManager.Configuration.Variables["KomunikatTyp"] = "2"; // aby została "domyślna"
					}
					catch (Exception)
					{
					}
				}
			}
			catch (Exception ex)
			{
				result = false;
				// The same message is logged for both modes, even when the failing string came
				// from caller-supplied credentials.
				LogError(ex, additionalInfo: "Nie udało się zautoryzować z bazą przy użyciu loginu ValdavanUserExcel2SQL");
			}
			finally
			{
				// The test connection is closed whether or not it opened; the strings themselves
				// stay set.
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}

		/// <summary>
		/// Zwraca otwarte połączenie z bazą danych
		/// </summary>
		/// <param name="standardConnString">Czy standardowe połączenie - nie dla innych operacji</param>
		/// <returns></returns>
		private static SqlConnection GetOpenSqlConnection(bool standardConnString = true)
		{
			// Remains null only if the SqlConnection constructor itself throws, for example on a
			// malformed string.
			SqlConnection conn = null;
			try
			{
				// true selects the dedicated-login string; false selects the string built from
				// caller-supplied credentials.
				if (standardConnString)
				{
					conn = new SqlConnection(ConnectionString);
				}
				else
				{
					conn = new SqlConnection(ConnectionStringToExcelOperations);
				}
				// On failure the exception is logged, not thrown. The caller gets a connection
				// that is not open, or null, and its next command throws into the caller's own
				// catch, so such an error is logged twice.
				conn.Open();
			}
			catch (Exception ex)
			{
				LogError(ex, additionalInfo: $"Połączenie otwierana przy standardConnString: {standardConnString}");
			}
			return conn;
		}

		/// <summary>
		/// Zamyka połączenie z bazą danych
		/// </summary>
		/// <param name="sqlConn">Połączenie</param>
		private static void CloseOpenedSqlConnection(SqlConnection sqlConn)
		{
			// Accepts null and already closed connections so every finally block can call it
			// unconditionally. The connection is closed but not disposed, and an error while
			// closing is only logged.
			try
			{
				if (sqlConn != null)
				{
					if (sqlConn.State == ConnectionState.Open)
					{
						sqlConn.Close();
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
		}

		/// <summary>
		/// Reads SES_ADOSPID from CDN.Sesje for the given session over the dedicated-login
		/// connection. If several rows match, the last one read wins; with no match or on error the
		/// result is 0.
		/// </summary>
		private static int GetADOConnectionFromCurrentSession(long sessionID)
		{
			int result = 0;
			SqlConnection conn = null;

			try
			{
				string query = @"select SES_ADOSPID 
from CDN.Sesje 
where SES_SesjaID = @SessionID";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn);
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = 30000;
				// BigInt matches the long session id, so large ids are not truncated on the way to
				// SQL.
				cmd.Parameters.Add("SessionID", SqlDbType.BigInt).Value = sessionID;
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						// Overwritten on each row, so only the last row's value is returned.
						result = GetInt(reader, "SES_ADOSPID");
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}

		#endregion

		#region Valdavan Methods

		/// <summary>
		/// Pobiera informację inf o instalowanej aplikacji z ADO
		/// </summary>
		/// <returns></returns>
		public static ProAppModel GetAppInfo()
		{
			// Stays null when no ProApp row has the current AppCode or when the query fails, so
			// callers must null-check the result.
			ProAppModel result = null;
			SqlConnection conn = null;

			try
			{
				string query = @"select PrA_ID, PrA_ApplicationCode, PrA_ApplicationName, PrA_ApplicationKey, PrA_CurrentAppVersion
from AO.ProApp
where PrA_ApplicationCode = @ApplicationCode;";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn) { CommandType = CommandType.Text, CommandTimeout = 30000 };
				// Looks the row up by AppStateGlobal.AppCode, the same code that
				// CreateOrUpdateDatabaseStructures inserts.
				cmd.Parameters.Add("ApplicationCode", SqlDbType.VarChar).Value = AppStateGlobal.AppCode;
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						// A new model is built for each row, so if several rows shared a code the
						// last one would win.
						result = new ProAppModel()
						{
							PrA_ID = GetInt(reader, "PrA_ID"),
							PrA_ApplicationCode = GetString(reader, "PrA_ApplicationCode"),
							PrA_ApplicationName = GetString(reader, "PrA_ApplicationName"),
							PrA_ApplicationKey = GetNullableString(reader, "PrA_ApplicationKey"),
							PrA_CurrentAppVersion = GetString(reader, "PrA_CurrentAppVersion")
						};
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}


		/// <summary>
		/// Pobiera informacje z konfiguracji
		/// </summary>
		/// <param name="key">Klucz w konfiguracji, bez ujęcia wszystkie wpisy</param>
		public static ProAppConfigModel ProAppConfigGet(string appCode, string key)
		{
			// The helper returns an empty list both for a missing key and for an error, so
			// FirstOrDefault yields null in both cases. Rows written through ProAppConfigAdd hold
			// at most one value per application and key.
			return ProAppConfigGetHelper(appCode, key).FirstOrDefault();
		}

		/// <summary>
		/// Pobiera wszystkie informacje z konfiguracji
		/// </summary>
		public static List<ProAppConfigModel> ProAppConfigGetAll(string appCode)
		{
			// A null key becomes DBNull in the helper, and ISNULL(@Key, PaC_Key) in the procedure
			// then matches every key of the application.
			return ProAppConfigGetHelper(appCode, null);
		}

		/// <summary>
		/// Shared by the single-key and all-keys lookups. The procedure returns no result set when
		/// the application code is unknown, which yields an empty list here.
		/// </summary>
		private static List<ProAppConfigModel> ProAppConfigGetHelper(string appCode, string key)
		{
			List<ProAppConfigModel> result = new List<ProAppConfigModel>();
			SqlConnection conn = null;

			try
			{
				string query = @"AO.ProAppConfigGet";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn) { CommandType = CommandType.StoredProcedure, CommandTimeout = 30000 };
				cmd.Parameters.Add("AppCode", SqlDbType.VarChar).Value = appCode;
				// Must stay nullable, because passing null is how ProAppConfigGetAll asks for
				// every key.
				AddNullableParameter(cmd, "Key", SqlDbType.VarChar, key);
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						result.Add(new ProAppConfigModel()
						{
							PaC_ID = GetInt(reader, "PaC_ID"),
							PaC_ApplicationID = GetInt(reader, "PaC_ApplicationID"),
							PaC_Key = GetString(reader, "PaC_Key"),
							PaC_Value = GetString(reader, "PaC_Value")
						});
					}
				}
			}
			catch (Exception ex)
			{
				// Rows read before the failure stay in the returned list.
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}

		/// <summary>
		/// Zapisuje informacje w konfiguracji
		/// </summary>
		/// <param name="key">Klucz w konfiguracji</param>
		public static void ProAppConfigAdd(string appCode, string key, string value)
		{
			// Upsert through AO.ProAppConfigAdd: an existing key of the application is updated and
			// a new one is inserted. An unknown application code makes the procedure return
			// without writing, and the caller is not told.
			SqlConnection conn = null;

			try
			{
				string query = @"AO.ProAppConfigAdd";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn) { CommandType = CommandType.StoredProcedure, CommandTimeout = 30000 };
				cmd.Parameters.Add("AppCode", SqlDbType.VarChar).Value = appCode;
				cmd.Parameters.Add("Key", SqlDbType.VarChar).Value = key;
				// Key and value are plain parameters, so a null here is not sent as SQL NULL; the
				// resulting error is only logged.
				cmd.Parameters.Add("Value", SqlDbType.VarChar).Value = value;
				cmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}
		}

		/// <summary>
		/// Pobranie NIP firmy
		/// </summary>
		public static string GetNIP()
		{
			// Stays empty when no company row is found, and a NULL Frm_NIP also reads back as
			// empty because DBNull converts to an empty string.
			string result = "";
			SqlConnection conn = null;

			try
			{
				// Takes the tax number of the company linked to the FrmStruktura row with FRS_ID =
				// 1; with several matching rows the last one wins.
				string query = @"select Frm_NIP
from CDN.FrmStruktura
join CDN.Firma on FRS_FrmNumer = Frm_GidNumer
where FRS_ID = 1;";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn);
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = 30000;
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						result = GetString(reader, "Frm_NIP");
					}
				}
				// Keeps digits only, so for example "PL 123-456-78-19" becomes "1234567819".
				result = new string(result.Where(c => char.IsDigit(c)).ToArray());
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}

		/// <summary>
		/// Sprawdza czy operator istnieje, oraz czy jest administratorem
		/// </summary>
		/// <returns> operator_id (jeżeli nie znalazł - 0) i czy jest administratorem</returns>
		public static (int operatorID, bool isAdmin) CheckOperatorIDAndAdminInfo(string operatorCode)
		{
			// Defaults returned when the query fails; they match what the SQL yields for an
			// unknown operator code.
			bool isAdmin = false;
			int operatorID = 0;
			SqlConnection conn = null;

			try
			{
				// The final select always returns exactly one row, because the variables keep
				// their defaults 0 and 0 when no CDN.OpeKarty card has this Ope_Ident. The result
				// is (0, false) for an unknown operator, and isAdmin is true only when
				// Ope_Administrator is exactly 1.
				string query = @"declare @IsAdmin bit = 0;
declare @OperatorID int = 0;
select @IsAdmin = case when Ope_Administrator = 1 then 1
					   else 0
				  end,
	   @OperatorID = Ope_GIDNumer
from CDN.OpeKarty
where Ope_Ident = @OperatorCode;

select @IsAdmin as IsAdmin, @OperatorID as OperatorID;";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn) { CommandType = CommandType.Text, CommandTimeout = 30000 };
				cmd.Parameters.Add("OperatorCode", SqlDbType.VarChar).Value = operatorCode;
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						operatorID = GetInt(reader, "OperatorID");
						isAdmin = GetBool(reader, "IsAdmin");
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return (operatorID, isAdmin);
		}

		/// <summary>
		/// Stores the token as PrA_ApplicationKey on the ProApp row whose id is AppStateGlobal.ID.
		/// If that id matches no row, nothing changes and no error is raised.
		/// </summary>
		public static void SaveAppToken(string token)
		{
			SqlConnection conn = null;

			try
			{
				string query = @"update A set PrA_ApplicationKey = @Token
from AO.ProApp A
where PrA_ID = @AppID;";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn) { CommandType = CommandType.Text, CommandTimeout = 30000 };
				cmd.Parameters.Add("Token", SqlDbType.NVarChar).Value = token;
				cmd.Parameters.Add("AppID", SqlDbType.Int).Value = AppStateGlobal.ID;
				cmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}
		}

		/// <summary>
		/// Pobiera ID operatora po kodzie
		/// </summary>
		public static int GetOperatorIDByCode(string opeIdent)
		{
			// -1 marks an unknown operator or a failed query, unlike CheckOperatorIDAndAdminInfo,
			// which reports 0 for an unknown code.
			int result = -1;
			SqlConnection conn = null;

			try
			{
				string query = @"select Ope_GIDNumer from CDN.OpeKarty where Ope_Ident = @OpeIdent";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn) { CommandType = CommandType.Text, CommandTimeout = 30000 };
				cmd.Parameters.Add("OpeIdent", SqlDbType.VarChar).Value = opeIdent;
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						// If several cards share the identifier, the last row read wins.
						result = GetInt(reader, "Ope_GIDNumer");
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}

		/// <summary>
		/// Dodaje nowe zapytanie
		/// </summary>
		/// <param name="id">ID zapytania przy aktualizacji</param>
		/// <param name="isActive">Czy zapytanie jest aktywne</param>
		/// <param name="name">Nazwa zapytania</param>
		/// <param name="sqlQuery">Treść zapytania</param>
		/// <param name="operatorID">ID operatora</param>
		/// <param name="permissionType">Typ uprawnień</param>
		/// <returns>ID nowo dodanego zapytania</returns>
		public static int SaveQuery(int? id, bool isActive, string name, string sqlQuery, int operatorID, int permissionType)
		{
			// Stays -1 only when the command fails; a successful run always returns an id.
			int result = -1;
			SqlConnection conn = null;

			try
			{
				// A null @ID inserts a new query with the same operator as creator and last
				// editor. The defaults then fill the dates, EsQ_IsDeleted = 0 and so on, and
				// SCOPE_IDENTITY gives the new id. Otherwise the row is updated with a fresh
				// EsQ_LastChangeDate and the given id is echoed back, even when no row had that
				// id.
				string query = @"if @ID is null
begin
	insert into AO.Excel2SQLQuery (EsQ_Name, EsQ_IsActive, EsQ_QueryString, 
								   EsQ_LastChangeOperatorID, EsQ_CreatedOperatorID, EsQ_PermissionType)
		   values (@Name, @IsActive, @QueryString,
				   @OperatorID, @OperatorID, @PermissionType);

	set @ID = SCOPE_IDENTITY();
end else
begin
	update AO.Excel2SQLQuery set EsQ_Name = @Name,
								 EsQ_IsActive = @IsActive,
								 EsQ_QueryString = @QueryString,
								 EsQ_LastChangeOperatorID = @OperatorID,
								 EsQ_LastChangeDate = GETDATE(),
								 EsQ_PermissionType = @PermissionType
								 
	where EsQ_ID = @ID;
end
select @ID as ID;";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn) { CommandType = CommandType.Text, CommandTimeout = 30000 };

				// null for id selects the insert branch; any value, including 0, selects the
				// update.
				AddNullableParameter(cmd, "ID", SqlDbType.Int, id);
				cmd.Parameters.Add("IsActive", SqlDbType.Bit).Value = isActive;
				cmd.Parameters.Add("Name", SqlDbType.VarChar).Value = name;
				cmd.Parameters.Add("QueryString", SqlDbType.VarChar).Value = sqlQuery;
				cmd.Parameters.Add("OperatorID", SqlDbType.Int).Value = operatorID;
				cmd.Parameters.Add("PermissionType", SqlDbType.Int).Value = permissionType;

				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						// The single row from select @ID carries either the new identity or the id
						// passed in.
						result = GetInt(reader, "ID");
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}

		/// <summary>
		/// Pobiera zapytania
		/// </summary>
		/// <param name="operatorID">ID operatora, przy braku zwraca wszystkie</param>
		public static List<ExcelQueryModel> GetQueries(int operatorID)
		{
			// Empty when the operator may see no query or when the procedure fails.
			List<ExcelQueryModel> result = new List<ExcelQueryModel>();
			SqlConnection conn = null;

			try
			{
				// The procedure skips rows with EsQ_IsDeleted = 1. An operator whose card has
				// Ope_Administrator = 1 sees every remaining query, active or not. Anyone else
				// sees only active queries whose EsQ_PermissionType is 1, or 2 with a type-2
				// permission row for them, or 3 without a type-3 permission row for them. For
				// example, operator 7 sees a type-3 query unless a row (query, 7, 3) exists.
				string query = @"AO.Excel2SQLGetAvaliableQueries";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn) { CommandType = CommandType.StoredProcedure, CommandTimeout = 30000 };
				// An id that matches no card is treated as a non-administrator and gets the
				// filtered list.
				cmd.Parameters.Add("OperatorID", SqlDbType.Int).Value = operatorID;

				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						result.Add(new ExcelQueryModel()
						{
							EsQ_ID = GetInt(reader, "EsQ_ID"),
							EsQ_Name = GetString(reader, "EsQ_Name"),
							EsQ_IsActive = GetBool(reader, "EsQ_IsActive"),
							EsQ_QueryString = GetString(reader, "EsQ_QueryString"),
							EsQ_LastChangeDate = GetDate(reader, "EsQ_LastChangeDate"),
							EsQ_LastChangeOperatorID = GetInt(reader, "EsQ_LastChangeOperatorID"),
							EsQ_CreatedDate = GetDate(reader, "EsQ_CreatedDate"),
							EsQ_CreatedOperatorID = GetInt(reader, "EsQ_CreatedOperatorID"),
							EsQ_PermissionType = GetInt(reader, "EsQ_PermissionType")
						});
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}

		/// <summary>
		/// Ustawia flagę usunięty na zapytaniu
		/// </summary>
		/// <param name="id">ID zapytania</param>
		/// <param name="operatorID">ID operatora</param>
		public static void RemoveQuery(int id, int operatorID)
		{
			SqlConnection conn = null;

			try
			{
				// Soft delete: the row stays, with its variables, controls and permission rows,
				// but AO.Excel2SQLGetAvaliableQueries no longer returns it.
				string query = @"update AO.Excel2SQLQuery set EsQ_IsDeleted = 1,
							 EsQ_LastChangeDate = GETDATE(),
							 EsQ_LastChangeOperatorID = @OperatorID
where EsQ_ID = @ID;";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn) { CommandType = CommandType.Text, CommandTimeout = 30000 };
				cmd.Parameters.Add("OperatorID", SqlDbType.Int).Value = operatorID;
				cmd.Parameters.Add("ID", SqlDbType.Int).Value = id;
				cmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}
		}

		/// <summary>
		///  Zapisuje globalne ustawienia zapytania
		/// </summary>
		/// <param name="id">ID zapytania</param>
		/// <param name="queryPermissionType">Typ uprawnienia do zapytania</param>
		public static void SaveQueryPermissionType(int id, int queryPermissionType)
		{
			SqlConnection conn = null;

			try
			{
				// Changes only the permission type, without touching the last-change date or
				// operator. Existing permission rows are kept, but the procedure reads only rows
				// whose EqP_PermissionType equals the query's type. Switching a query from 2 to 3
				// therefore leaves its type-2 rows stored but without effect.
				string query = @"update AO.Excel2SQLQuery set EsQ_PermissionType = @PermissionType
where EsQ_ID = @ID;";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn) { CommandType = CommandType.Text, CommandTimeout = 30000 };
				cmd.Parameters.Add("PermissionType", SqlDbType.Int).Value = queryPermissionType;
				cmd.Parameters.Add("ID", SqlDbType.Int).Value = id;
				cmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}
		}

		/// <summary>
		/// dodaje osbę do uprawnień
		/// </summary>
		/// <param name="queryID">ID zapytania</param>
		/// <param name="permissionID">Typ uprawnienia</param>
		/// <param name="operatorID">Ope_GIDNumer</param>
		public static void AddUserToPermissionType(int queryID, int permissionID, int operatorID)
		{
			SqlConnection conn = null;

			try
			{
				// Inserts only if the same query, operator and permission type triple is missing,
				// so repeated calls leave a single row.
				string query = @"if not exists (select 1
			   from AO.Excel2SQLQueryPermission
			   where EqP_EsQID = @QueryID
			   and EqP_OperatorID = @OperatorID
			   and EqP_PermissionType = @PermissionType)
begin
	insert into AO.Excel2SQLQueryPermission (EqP_EsQID, EqP_OperatorID, EqP_PermissionType)
		   values (@QueryID, @OperatorID, @PermissionType);
end";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn) { CommandType = CommandType.Text, CommandTimeout = 30000 };
				cmd.Parameters.Add("PermissionType", SqlDbType.Int).Value = permissionID;
				cmd.Parameters.Add("OperatorID", SqlDbType.Int).Value = operatorID;
				cmd.Parameters.Add("QueryID", SqlDbType.Int).Value = queryID;
				cmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}
		}

		/// <summary>
		/// Pobranie Operatorów używających zapytanie
		/// </summary>
		/// <param name="queryID">ID zapytania</param>
		/// <param name="permissionType">Typ uprawnienia</param>
		/// <returns></returns>
		public static List<UserPermissionModel> GetUserPermissions(int queryID, int permissionType)
		{
			List<UserPermissionModel> result = new List<UserPermissionModel>();
			SqlConnection conn = null;

			try
			{
				// The inner join with CDN.OpeKarty drops permission rows whose operator card no
				// longer exists, so they are neither listed nor removable from this list. The
				// EqP_ID returned here is the key RemoveUserFromPermissions expects.
				string query = @"select P.EqP_ID, Ope_Ident, Ope_Nazwisko
from AO.Excel2SQLQueryPermission P
join CDN.OpeKarty on Ope_GIDNumer = P.EqP_OperatorID
where P.EqP_PermissionType = @PermissionType
	  and P.EqP_EsQID = @QueryID;"; conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn);
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = 30000;
				cmd.Parameters.Add("PermissionType", SqlDbType.Int).Value = permissionType;
				cmd.Parameters.Add("QueryID", SqlDbType.Int).Value = queryID;
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						result.Add(new UserPermissionModel()
						{
							EqP_ID = GetInt(reader, "EqP_ID"),
							Ope_Ident = GetString(reader, "Ope_Ident"),
							Ope_Nazwisko = GetString(reader, "Ope_Nazwisko")
						});
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}

		/// <summary>
		/// Usuwa operatora z uprawnień do zapytania
		/// </summary>
		/// <param name="userPermission">ID obiektu uprawnienia do zapytania</param>
		public static void RemoveUserFromPermissions(int userPermission)
		{
			SqlConnection conn = null;

			try
			{
				// Deletes one permission row by its EqP_ID, not by query and operator; an unknown
				// id deletes nothing.
				string query = @"delete from AO.Excel2SQLQueryPermission
where EqP_ID = @ID";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn) { CommandType = CommandType.Text, CommandTimeout = 30000 };
				cmd.Parameters.Add("ID", SqlDbType.Int).Value = userPermission;
				cmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}
		}

		/// <summary>
		/// Dodaje lub aktualizuje zmienną zapytania
		/// </summary>
		/// <param name="variable">Zmienna, przy ID większym od 0 aktualizacja</param>
		public static int AddQueryVariable(QueryVariableModel variable)
		{
			// Stays -1 only when the command fails.
			int result = -1;
			int? id = null;
			// Any SqV_ID of 0 or below is sent as null, which selects the insert branch.
			if (variable.SqV_ID > 0)
			{
				id = variable.SqV_ID;
			}
			SqlConnection conn = null;

			try
			{
				// The update branch does not change SqV_EsQID, so an existing variable cannot be
				// moved to another query through this method. The id returned is the new identity
				// on insert, or the given id on update.
				string query = @"if @ID is null
begin
	insert into AO.Excel2SQLQueryVariable (SqV_EsQID, SqV_VariableName, SqV_MappingColumn,
										   SqV_VariableType, SqV_IsNullableValue)
		   values (@QueryID, @VariableName, @MappingColumn,
				   @VariableType, @CanNull);
	set @ID = SCOPE_IDENTITY();
end else
begin
	update AO.Excel2SQLQueryVariable set SqV_VariableName = @VariableName,
										 SqV_MappingColumn = @MappingColumn,
										 SqV_VariableType = @VariableType,
										 SqV_IsNullableValue = @CanNull
	where SqV_ID = @ID;				 
end
select @ID as ID;";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn) { CommandType = CommandType.Text, CommandTimeout = 30000 };

				AddNullableParameter(cmd, "ID", SqlDbType.Int, id);
				cmd.Parameters.Add("QueryID", SqlDbType.Int).Value = variable.SqV_EsQID;
				cmd.Parameters.Add("VariableName", SqlDbType.VarChar).Value = variable.SqV_VariableName;
				cmd.Parameters.Add("MappingColumn", SqlDbType.VarChar).Value = variable.SqV_MappingColumn;
				cmd.Parameters.Add("VariableType", SqlDbType.Int).Value = variable.SqV_VariableType;
				cmd.Parameters.Add("CanNull", SqlDbType.Bit).Value = variable.SqV_IsNullableValue;

				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						result = GetInt(reader, "ID");
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}

		/// <summary>
		/// Pobiera zmienne do zapytania
		/// </summary>
		/// <param name="id">ID zapytania przy braku pobranie wszystkich</param>
		public static List<QueryVariableModel> GetQueryVariables(int? id)
		{
			List<QueryVariableModel> result = new List<QueryVariableModel>();
			SqlConnection conn = null;

			try
			{
				// A null @ID makes ISNULL compare SqV_EsQID with itself, which returns every
				// variable of every query.
				string query = @"select SqV_ID, SqV_EsQID, SqV_VariableName, SqV_MappingColumn, 
	   SqV_VariableType, SqV_IsNullableValue
from AO.Excel2SQLQueryVariable
where SqV_EsQID = ISNULL(@ID, SqV_EsQID)";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn) { CommandType = CommandType.Text, CommandTimeout = 30000 };

				AddNullableParameter(cmd, "ID", SqlDbType.Int, id);

				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						result.Add(new QueryVariableModel()
						{
							SqV_ID = GetInt(reader, "SqV_ID"),
							SqV_EsQID = GetInt(reader, "SqV_EsQID"),
							SqV_VariableName = GetString(reader, "SqV_VariableName"),
							SqV_MappingColumn = GetString(reader, "SqV_MappingColumn"),
							SqV_VariableType = GetInt(reader, "SqV_VariableType"),
							SqV_IsNullableValue = GetBool(reader, "SqV_IsNullableValue")
						});
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}

		/// <summary>
		/// Usuwa zapytanie zmienna
		/// <param name="id">ID zmiennej</param>
		/// </summary>
		public static void RemoveQueryVariable(int id)
		{
			SqlConnection conn = null;

			try
			{
				// Removes the variable row outright by SqV_ID; queries that still reference the
				// name then lack that parameter when run.
				string query = @"delete from AO.Excel2SQLQueryVariable
where SqV_ID = @ID;";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn) { CommandType = CommandType.Text, CommandTimeout = 30000 };
				cmd.Parameters.Add("ID", SqlDbType.Int).Value = id;
				cmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}
		}

		/// <summary>
		/// Pobiera kontrole do zapytania
		/// </summary>
		/// <param name="id">ID zapytania przy braku pobranie wszystkich</param>
		public static List<QueryControlModel> GetQueryControls(int? id)
		{
			List<QueryControlModel> result = new List<QueryControlModel>();
			SqlConnection conn = null;

			try
			{
				// A null @ID returns the controls of every query. The rows carry no ORDER BY, so
				// ordering by SqC_OrdinalNumber is left to the caller.
				string query = @"select SqC_ID, SqC_EsQID, SqC_TypeID, SqC_Name, SqC_DisplayText, SqC_InitQuery, SqC_DefaultValueQuery, SqC_OrdinalNumber
                                 from AO.Excel2SQLQueryControl
                                 where SqC_EsQID = ISNULL(@ID, SqC_EsQID);";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn) { CommandType = CommandType.Text, CommandTimeout = 30000 };

				AddNullableParameter(cmd, "ID", SqlDbType.Int, id);

				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						result.Add(new QueryControlModel()
						{
							SqC_ID = GetInt(reader, "SqC_ID"),
							SqC_EsQID = GetInt(reader, "SqC_EsQID"),
							SqC_TypeID = GetInt(reader, "SqC_TypeID"),
							SqC_Name = GetString(reader, "SqC_Name"),
							SqC_DisplayText = GetString(reader, "SqC_DisplayText"),
							SqC_InitQuery = GetNullableString(reader, "SqC_InitQuery"),
							SqC_DefaultValueQuery = GetNullableString(reader, "SqC_DefaultValueQuery"),
							SqC_OrdinalNumber = GetInt(reader, "SqC_OrdinalNumber")
						});
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}

		/// <summary>
		/// Usuwa kontrolkę do zapytania
		/// <param name="id">ID kontorlki</param>
		/// </summary>
		public static void RemoveQueryControl(int id)
		{
			SqlConnection conn = null;

			try
			{
				// Deleting leaves a gap in the ordinal numbers, which UpDownQueryControls
				// tolerates because it looks for the nearest number, not the adjacent one.
				string query = @"delete from AO.Excel2SQLQueryControl
where SqC_ID = @ID;";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn) { CommandType = CommandType.Text, CommandTimeout = 30000 };
				cmd.Parameters.Add("ID", SqlDbType.Int).Value = id;
				cmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}
		}


		/// <summary>
		/// Zmiana pozycji kontrolki
		/// <param name="id">ID kontrolki</param>
		/// </summary>
		public static void UpDownQueryControls(int id, bool down)
		{
			SqlConnection conn = null;

			try
			{
				// Swaps SqC_OrdinalNumber with the nearest control of the same query: the next one
				// for down, else the previous one. At the first or last place nothing changes.
				string query = @"declare @EsQID int, @OrdinalNumber int, @OtherID int, @OtherOrdinalNumber int;
select @EsQID = SqC_EsQID, @OrdinalNumber = SqC_OrdinalNumber
from AO.Excel2SQLQueryControl
where SqC_ID = @ID;

if @Down = 1
begin
	select top 1 @OtherID = SqC_ID, @OtherOrdinalNumber = SqC_OrdinalNumber
	from AO.Excel2SQLQueryControl
	where SqC_EsQID = @EsQID
		  and SqC_OrdinalNumber > @OrdinalNumber
	order by SqC_OrdinalNumber asc;
end else
begin
	select top 1 @OtherID = SqC_ID, @OtherOrdinalNumber = SqC_OrdinalNumber
	from AO.Excel2SQLQueryControl
	where SqC_EsQID = @EsQID
		  and SqC_OrdinalNumber < @OrdinalNumber
	order by SqC_OrdinalNumber desc;
end

if @OtherID is not null
begin
	update AO.Excel2SQLQueryControl set SqC_OrdinalNumber = case when SqC_ID = @ID then @OtherOrdinalNumber
																  else @OrdinalNumber
															 end
	where SqC_ID in (@ID, @OtherID);
end";
				// Example: controls A, B and C of one query have ordinals 1, 3 and 4. Moving B
				// down swaps it with C, giving B = 4 and C = 3. An unknown @ID leaves @EsQID null,
				// and a control whose neighbour has an equal ordinal finds nothing strictly beyond
				// it; in both cases nothing changes.
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn) { CommandType = CommandType.Text, CommandTimeout = 30000 };
				cmd.Parameters.Add("ID", SqlDbType.Int).Value = id;
				// A Bit parameter: true moves the control towards higher ordinal numbers.
				cmd.Parameters.Add("Down", SqlDbType.Bit).Value = down;
				cmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}
		}


		/// <summary>
		/// Dodaje lub aktualizuje kontrolkę zapytania
		/// </summary>
		/// <param name="control">Kontrolka, przy ID większym od 0 aktualizacja</param>
		public static int AddQueryControl(QueryControlModel control)
		{
			int result = -1;
			int? id = null;
			// An id of 0 or below is sent as null, which selects the insert branch.
			if (control.SqC_ID > 0)
			{
				id = control.SqC_ID;
			}
			SqlConnection conn = null;

			try
			{
				// Unlike AddQueryVariable, the update branch also rewrites SqC_EsQID, so a control
				// can be moved to another query. SqC_OrdinalNumber is taken as given, so callers
				// choose the position, and duplicates are not prevented.
				string query = @"if @ID is null
                                begin
	                                insert into AO.Excel2SQLQueryControl (SqC_EsQID, SqC_TypeID, SqC_Name, SqC_DisplayText, 
										                                  SqC_InitQuery, SqC_DefaultValueQuery, SqC_OrdinalNumber)
		                                   values (@QueryID, @ControlType, @ControlName, @ControlDisplayName,
				                                   @ControlInitQuery, @DefaultValueQuery, @OrdinalNumber);
	                                set @ID = SCOPE_IDENTITY();
                                end else
                                begin
	                                update AO.Excel2SQLQueryControl set SqC_EsQID = @QueryID,
										                                SqC_TypeID = @ControlType,
										                                SqC_Name = @ControlName,
										                                SqC_DisplayText = @ControlDisplayName,
										                                SqC_InitQuery = @ControlInitQuery,
										                                SqC_DefaultValueQuery = @DefaultValueQuery, 
										                                SqC_OrdinalNumber = @OrdinalNumber
	                                where SqC_ID = @ID;				 
                                end
                                select @ID as ID;";
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn) { CommandType = CommandType.Text, CommandTimeout = 30000 };

				AddNullableParameter(cmd, "ID", SqlDbType.Int, id);
				cmd.Parameters.Add("QueryID", SqlDbType.Int).Value = control.SqC_EsQID;
				cmd.Parameters.Add("ControlType", SqlDbType.Int).Value = control.SqC_TypeID;
				cmd.Parameters.Add("ControlName", SqlDbType.VarChar).Value = control.SqC_Name;
				cmd.Parameters.Add("ControlDisplayName", SqlDbType.VarChar).Value = control.SqC_DisplayText;
				// Both queries are nullable columns, so a null init or default-value query is
				// stored as SQL NULL.
				AddNullableParameter(cmd, "ControlInitQuery", SqlDbType.VarChar, control.SqC_InitQuery);
				AddNullableParameter(cmd, "DefaultValueQuery", SqlDbType.VarChar, control.SqC_DefaultValueQuery);
				cmd.Parameters.Add("OrdinalNumber", SqlDbType.Int).Value = control.SqC_OrdinalNumber;


				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						result = GetInt(reader, "ID");
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}

		/// <summary>
		/// Pobranie listy do kontrolek
		/// </summary>
		/// <param name="query">zapytanie</param>
		/// <returns>Lista obiektów</returns>
		public static List<ComboboxItemsModel> GetComboboxValues(string query)
		{
			// Empty when the query returns no rows or fails; rows read before a failure are kept.
			List<ComboboxItemsModel> result = new List<ComboboxItemsModel>();
			SqlConnection conn = null;

			try
			{
				// The caller's query text runs as-is on the dedicated-login connection.
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn);
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = 30000;
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						result.Add(new ComboboxItemsModel()
						{
							ID = GetInt(reader, 0),
							Name = GetNullableString(reader, 1)
						});
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}

		/// <summary>
		/// Wykonuje zapytanie
		/// </summary>
		/// <param name="sqlQuery">Treść zapytania</param>
		/// <param name="variables">Lista zmiennych</param>
		/// <param name="sessionID">SessionID</param>
		/// <param name="onlyPreviewMode">Czy tylko podgląd - czyli rollback</param>
		/// <returns>Czy udało się wykonać zapytanie oraz treść błędu</returns>
		public static (int queryResult, string queryMessage, int returnValue, int additionalReturnValue) RunQuery(string sqlQuery, List<QueryVariableModel> variables,
			List<SqlParameter> controls, long sessionID, bool onlyPreviewMode = false)
		{
			// Stays OK when the query returns no status row that the reader loops below accept.
			int queryResult = (int)QueryResult.OK;
			string queryMessage = "";
			int returnValue = 0;
			int additionalReturnValue = 0;
			SqlConnection conn = null;

			try
			{
				// A negative session id is clamped to 0 before it goes into the transaction name,
				// for example 'IxleRelTran0'.
				if (sessionID < 0)
				{
					sessionID = 0;
				}

				StringBuilder sb = new StringBuilder();
				sb.Append(@"DECLARE @TransactionName VARCHAR(40) = 'IxleRelTran' + CAST(@TransactionSessionID AS VARCHAR(20));
begin try
	BEGIN TRAN @TransactionName;
	");
				sb.AppendLine(sqlQuery);
				string commitInfo = "COMMIT";
				// Preview runs the same statements but rolls the transaction back, so results and
				// messages are produced without keeping changes.
				if (onlyPreviewMode)
				{
					commitInfo = "ROLLBACK";
				}
				// Errors raised inside the transaction are turned into a result row of 2, a
				// message with the user-relative line and 0, 0. That row is read by the loops
				// below like any status row.
				sb.AppendLine(@"
	" + commitInfo + @" TRAN @TransactionName;
end try
begin catch
	ROLLBACK TRAN @TransactionName;
	select 2, 'Błąd w kodzie linia ' + cast(ERROR_LINE() - 3 as varchar) + ' : '  + ERROR_MESSAGE() + ' ', 
		   0, 0; 
end catch");

				// Runs under the caller-supplied credentials, so CheckConnectionString(global:
				// false) must have been called first.
				conn = GetOpenSqlConnection(standardConnString: false);
				SqlCommand cmd = new SqlCommand(sb.ToString(), conn);
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = 30000;
				// Feeds the transaction name, for example session 42 gives 'IxleRelTran42'.
				cmd.Parameters.Add("TransactionSessionID", SqlDbType.BigInt).Value = sessionID;
				// Each variable becomes a parameter named SqV_VariableName and typed from
				// SqV_VariableType. A type outside the five handled here adds no parameter, so a
				// query using that name fails. For non-nullable variables the value is assigned
				// directly, and a null there is not sent as SQL NULL.
				foreach (QueryVariableModel variable in variables)
				{
					if (variable.SqV_VariableType == (int)QueryParameterType.String)
					{
						if (variable.SqV_IsNullableValue)
						{
							AddNullableParameter(cmd, variable.SqV_VariableName, SqlDbType.VarChar, variable.VariableValue);
						}
						else
						{
							cmd.Parameters.Add(variable.SqV_VariableName, SqlDbType.VarChar).Value = variable.VariableValue;
						}
					}
					else if (variable.SqV_VariableType == (int)QueryParameterType.Boolean)
					{
						if (variable.SqV_IsNullableValue)
						{
							AddNullableParameter(cmd, variable.SqV_VariableName, SqlDbType.Bit, variable.VariableValue);
						}
						else
						{
							cmd.Parameters.Add(variable.SqV_VariableName, SqlDbType.Bit).Value = variable.VariableValue;
						}
					}
					else if (variable.SqV_VariableType == (int)QueryParameterType.Int)
					{
						if (variable.SqV_IsNullableValue)
						{
							AddNullableParameter(cmd, variable.SqV_VariableName, SqlDbType.Int, variable.VariableValue);
						}
						else
						{
							cmd.Parameters.Add(variable.SqV_VariableName, SqlDbType.Int).Value = variable.VariableValue;
						}
					}
					else if (variable.SqV_VariableType == (int)QueryParameterType.Money)
					{
						if (variable.SqV_IsNullableValue)
						{
							AddNullableParameter(cmd, variable.SqV_VariableName, SqlDbType.Decimal, variable.VariableValue);
						}
						else
						{
							cmd.Parameters.Add(variable.SqV_VariableName, SqlDbType.Decimal).Value = variable.VariableValue;
						}
					}
					else if (variable.SqV_VariableType == (int)QueryParameterType.DateTime)
					{
						if (variable.SqV_IsNullableValue)
						{
							AddNullableParameter(cmd, variable.SqV_VariableName, SqlDbType.DateTime, variable.VariableValue);
						}
						else
						{
							cmd.Parameters.Add(variable.SqV_VariableName, SqlDbType.DateTime).Value = variable.VariableValue;
						}
					}
				}

				// Each control value is copied into a new nullable parameter with the same name
				// and type, instead of adding the caller's SqlParameter object. A SqlParameter can
				// belong to only one command's collection, so copying lets the same list be passed
				// to several runs.
				foreach (SqlParameter control in controls)
				{
					AddNullableParameter(cmd, control.ParameterName, control.SqlDbType, control.Value);
				}

				// The system parameters are added only when the query text contains their exact,
				// case-sensitive names, for example @systemOperator_ID but not @SystemOperator_ID.
				if (sqlQuery.Contains("@systemOperator_ID"))
				{
					cmd.Parameters.Add("systemOperator_ID", SqlDbType.Int).Value = APIHelper.OperatorID;
				}

				if (sqlQuery.Contains("@systemOperator_CODE"))
				{
					cmd.Parameters.Add("systemOperator_CODE", SqlDbType.VarChar).Value = APIHelper.OperatorCode;
				}

				if (sqlQuery.Contains("@systemSession_ID"))
				{
					// Sent as Int although the session id is a long elsewhere in this class.
					cmd.Parameters.Add("systemSession_ID", SqlDbType.Int).Value = APIHelper.SessionID;
				}

				int returnResult = -1;
				int fieldCount = 0;
				// Every row of every result set is scanned. A row counts as a status row when its
				// first column converts to an int equal to OK, Error or Warning; it then sets the
				// result, and its second, third and fourth columns set the message and the two
				// return values when present. The last such row wins. A row of (code, 'Saved', 15)
				// sets returnValue to 15 and leaves additionalReturnValue at 0.
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						try
						{
							fieldCount = reader.FieldCount;
							returnResult = Convert.ToInt32(reader[0]);
							if (returnResult == (int)QueryResult.OK || returnResult == (int)QueryResult.Error || returnResult == (int)QueryResult.Warning)
							{
								queryResult = returnResult;
								if (fieldCount > 1)
								{
									queryMessage = reader[1].ToString();
								}
								if (fieldCount > 2)
								{
									returnValue = Convert.ToInt32(reader[2]);
								}
								if (fieldCount > 3)
								{
									additionalReturnValue = Convert.ToInt32(reader[3]);
								}
							}
						}
						catch (Exception ex)
						{
							// A row whose first column is not convertible to int is logged and
							// skipped without ending the scan.
							LogError(ex);
						}
					}
					// The reader starts on the first result set, which the loop above has
					// consumed; NextResult moves through the remaining ones, such as the catch
					// block's error row.
					while (reader.NextResult())
					{
						while (reader.Read())
						{
							try
							{
								fieldCount = reader.FieldCount;
								returnResult = Convert.ToInt32(reader[0]);
								if (returnResult == (int)QueryResult.OK || returnResult == (int)QueryResult.Error || returnResult == (int)QueryResult.Warning)
								{
									queryResult = returnResult;
									if (fieldCount > 1)
									{
										queryMessage = reader[1].ToString();
									}
									if (fieldCount > 2)
									{
										returnValue = Convert.ToInt32(reader[2]);
									}
									if (fieldCount > 3)
									{
										additionalReturnValue = Convert.ToInt32(reader[3]);
									}
								}
							}
							catch (Exception ex)
							{
								LogError(ex);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Failures outside the T-SQL catch, such as a closed connection, a bad parameter
				// value or a timeout, end up here. Any partial status read earlier is replaced by
				// an Error result with the exception message.
				queryResult = (int)QueryResult.Error;
				queryMessage = $"Błąd po stronie ADO: {ex.Message}";
				returnValue = 0;
				additionalReturnValue = 0;
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return (queryResult, queryMessage, returnValue, additionalReturnValue);
		}

		/// <summary>
		/// Pobiera string z bazy danych
		/// </summary>
		/// <param name="query">Zapytanie</param>
		/// <returns></returns>
		public static string GetString(string query)
		{
			// Stays null only when no row comes back or the query fails. A NULL value reads as an
			// empty string, because DBNull converts to "".
			string result = null;
			SqlConnection conn = null;

			try
			{
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn);
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = 30000;
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						// Reads the first column of each row, so the last row's value is returned.
						result = GetString(reader, 0);
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}

		/// <summary>
		/// Pobiera bool z bazy danych
		/// </summary>
		/// <param name="query">Zapytanie</param>
		/// <returns></returns>
		public static bool GetBool(string query)
		{
			// false covers no rows, a failure, and a NULL value, because converting DBNull to bool
			// throws into the catch.
			bool result = false;
			SqlConnection conn = null;

			try
			{
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn);
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = 30000;
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						result = GetBool(reader, 0);
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}

		/// <summary>
		/// Pobiera int z bazy danych
		/// </summary>
		/// <param name="query">Zapytanie</param>
		/// <returns></returns>
		public static int GetInt(string query)
		{
			// 0 covers no rows and failures. A NULL in the first column throws during conversion,
			// leaving the value of any earlier row.
			int result = 0;
			SqlConnection conn = null;

			try
			{
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn);
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = 30000;
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						result = GetInt(reader, 0);
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}

		/// <summary>
		/// Pobiera decimal z bazy danych
		/// </summary>
		/// <param name="query">Zapytanie</param>
		/// <returns></returns>
		public static decimal GetDecimal(string query)
		{
			// As with GetInt, 0 covers no rows and failures, and a NULL value throws into the
			// catch.
			decimal result = 0;
			SqlConnection conn = null;

			try
			{
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn);
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = 30000;
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						result = GetDecimal(reader, 0);
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}

		/// <summary>
		/// Pobiera datę z bazy danych
		/// </summary>
		/// <param name="query">Zapytanie</param>
		/// <returns></returns>
		public static DateTime GetDateTime(string query)
		{
			// Defaults to the current time, so callers cannot tell a missing or failed result from
			// a real value.
			DateTime result = DateTime.Now;
			SqlConnection conn = null;

			try
			{
				conn = GetOpenSqlConnection();

				SqlCommand cmd = new SqlCommand(query, conn);
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = 30000;
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						result = GetDate(reader, 0);
					}
				}
			}
			catch (Exception ex)
			{
				LogError(ex);
			}
			finally
			{
				CloseOpenedSqlConnection(conn);
			}

			return result;
		}
		#endregion

		#region Functions
		/// <summary>
		/// Pobranie wartości bigint z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldName">Nazwa kolumny z ADO</param>
		/// <returns></returns>
		private static long? GetNullableLong(SqlDataReader reader, string fieldName)
		{
			long? result = null;

			// A NULL column gives null; any other value goes through Convert, which throws if it
			// cannot become a long.
			if (reader[fieldName] != DBNull.Value)
			{
				result = System.Convert.ToInt64(reader[fieldName]);
			}
			return result;
		}

		/// <summary>
		/// Pobranie wartości smallint z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldName">Nazwa kolumny z ADO</param>
		/// <returns></returns>
		private static short? GetNullableSmallInt(SqlDataReader reader, string fieldName)
		{
			short? result = null;

			if (reader[fieldName] != DBNull.Value)
			{
				result = System.Convert.ToInt16(reader[fieldName]);
			}
			return result;
		}

		/// <summary>
		/// Pobranie wartości smallint z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldName">Nazwa kolumny z ADO</param>
		/// <returns></returns>
		private static short GetSmallInt(SqlDataReader reader, string fieldName)
		{
			// Non-nullable variant: a NULL column makes Convert throw InvalidCastException, so it
			// suits NOT NULL columns only.
			return System.Convert.ToInt16(reader[fieldName]);
		}

		/// <summary>
		/// Pobranie wartości int z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldName">Nazwa kolumny z ADO</param>
		/// <returns></returns>
		private static int? GetNullableInt(SqlDataReader reader, string fieldName)
		{
			int? result = null;

			if (reader[fieldName] != DBNull.Value)
			{
				result = System.Convert.ToInt32(reader[fieldName]);
			}
			return result;
		}

		/// <summary>
		/// Pobranie wartości int z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldName">Nazwa kolumny z ADO</param>
		/// <returns></returns>
		private static int GetInt(SqlDataReader reader, string fieldName)
		{
			// Throws on a NULL column, because Convert.ToInt32 cannot convert DBNull; the calling
			// methods' catch blocks absorb this.
			return System.Convert.ToInt32(reader[fieldName]);
		}

		/// <summary>
		/// Pobranie wartości int z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldIndex">Indeks kolumny z ADO</param>
		/// <returns></returns>
		private static int GetInt(SqlDataReader reader, int fieldIndex)
		{
			// Index-based variant used for queries whose column names are unknown, such as
			// caller-supplied SQL.
			return System.Convert.ToInt32(reader[fieldIndex]);
		}

		/// <summary>
		/// Pobranie wartości real z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldName">Nazwa kolumny z ADO</param>
		/// <returns></returns>
		private static float? GetNullableFloat(SqlDataReader reader, string fieldName)
		{
			float? result = null;

			if (reader[fieldName] != DBNull.Value)
			{
				result = System.Convert.ToSingle(reader[fieldName]);
			}
			return result;
		}

		/// <summary>
		/// Pobranie wartości decimal z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldName">Nazwa kolumny z ADO</param>
		/// <returns></returns>
		private static decimal? GetNullableDecimal(SqlDataReader reader, string fieldName)
		{
			decimal? result = null;

			if (reader[fieldName] != DBNull.Value)
			{
				result = System.Convert.ToDecimal(reader[fieldName]);
			}
			return result;
		}

		/// <summary>
		/// Pobranie wartości decimal z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldName">Nazwa kolumny z ADO</param>
		/// <returns></returns>
		private static decimal GetDecimal(SqlDataReader reader, string fieldName)
		{
			// Throws on a NULL column for the same reason as GetInt.
			return System.Convert.ToDecimal(reader[fieldName]);
		}

		/// <summary>
		/// Pobranie wartości decimal z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldIndex">Indeks kolumny z ADO</param>
		/// <returns></returns>
		private static decimal GetDecimal(SqlDataReader reader, int fieldIndex)
		{
			return System.Convert.ToDecimal(reader[fieldIndex]);
		}

		/// <summary>
		/// Pobranie wartości datetime z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldName">Nazwa kolumny z ADO</param>
		/// <returns></returns>
		private static DateTime? GetNullableDate(SqlDataReader reader, string fieldName)
		{
			DateTime? result = null;

			if (reader[fieldName] != DBNull.Value)
			{
				result = System.Convert.ToDateTime(reader[fieldName]);
			}
			return result;
		}

		/// <summary>
		/// Pobranie wartości datetime z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldName">Nazwa kolumny z ADO</param>
		/// <returns></returns>
		private static DateTime GetDate(SqlDataReader reader, string fieldName)
		{
			// Throws on a NULL column. The EsQ date columns read through it are declared NOT NULL
			// in the setup script.
			return System.Convert.ToDateTime(reader[fieldName]);
		}

		/// <summary>
		/// Pobranie wartości datetime z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldIndex">Indeks kolumny z ADO</param>
		/// <returns></returns>
		private static DateTime GetDate(SqlDataReader reader, int fieldIndex)
		{
			return System.Convert.ToDateTime(reader[fieldIndex]);
		}

		/// <summary>
		/// Pobranie wartości time z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldName">Nazwa kolumny z ADO</param>
		/// <returns></returns>
		private static TimeSpan? GetNullableTime(SqlDataReader reader, string fieldName)
		{
			TimeSpan? result = null;

			if (reader[fieldName] != DBNull.Value)
			{
				// A direct unboxing cast, so the column must come back as a TimeSpan (SQL time);
				// other types throw InvalidCastException.
				result = (TimeSpan)reader[fieldName];
			}
			return result;
		}

		/// <summary>
		/// Pobranie wartości string z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldName">Nazwa kolumny z ADO</param>
		/// <returns></returns>
		private static string GetNullableString(SqlDataReader reader, string fieldName)
		{
			string result = null;

			if (reader[fieldName] != DBNull.Value)
			{
				// Uses ToString, so non-string columns such as numbers come back in their default
				// text form.
				result = reader[fieldName].ToString();
			}
			return result;
		}

		/// <summary>
		/// Pobranie wartości string z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldIndex">Indeks kolumny z ADO</param>
		/// <returns></returns>
		private static string GetNullableString(SqlDataReader reader, int fieldIndex)
		{
			string result = null;

			if (reader[fieldIndex] != DBNull.Value)
			{
				result = reader[fieldIndex].ToString();
			}
			return result;
		}

		/// <summary>
		/// Pobranie wartości string z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldName">Nazwa kolumny z ADO</param>
		/// <returns></returns>
		private static string GetString(SqlDataReader reader, string fieldName)
		{
			// A NULL column yields an empty string rather than null, because DBNull.ToString
			// returns "".
			return reader[fieldName].ToString();
		}

		/// <summary>
		/// Pobranie wartości string z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldIndex">Indeks kolumny z ADO</param>
		/// <returns></returns>
		private static string GetString(SqlDataReader reader, int fieldIndex)
		{
			return reader[fieldIndex].ToString();
		}

		/// <summary>
		/// Pobranie wartości bool z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldName">Nazwa kolumny z ADO</param>
		/// <returns></returns>
		private static bool? GetNullableBool(SqlDataReader reader, string fieldName)
		{
			bool? result = null;

			if (reader[fieldName] != DBNull.Value)
			{
				// Convert accepts bit columns as well as numeric values, where any nonzero number
				// is true.
				result = System.Convert.ToBoolean(reader[fieldName]);
			}
			return result;
		}

		/// <summary>
		/// Pobranie wartości bool z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldName">Nazwa kolumny z ADO</param>
		/// <returns></returns>
		private static bool GetBool(SqlDataReader reader, string fieldName)
		{
			// Throws on a NULL column, because DBNull cannot convert to bool.
			return System.Convert.ToBoolean(reader[fieldName]);
		}

		/// <summary>
		/// Pobranie wartości bool z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldIndex">Indeks kolumny z ADO</param>
		/// <returns></returns>
		private static bool GetBool(SqlDataReader reader, int fieldIndex)
		{
			return System.Convert.ToBoolean(reader[fieldIndex]);
		}

		/// <summary>
		/// Pobranie wartości tinyint z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldName">Nazwa kolumny z ADO</param>
		/// <returns></returns>
		private static byte? GetNullableByte(SqlDataReader reader, string fieldName)
		{
			byte? result = null;

			if (reader[fieldName] != DBNull.Value)
			{
				// Convert throws OverflowException for values outside 0 to 255.
				result = System.Convert.ToByte(reader[fieldName]);
			}
			return result;
		}

		/// <summary>
		/// Pobranie wartości tinyint z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldName">Nazwa kolumny z ADO</param>
		/// <returns></returns>
		private static byte GetByte(SqlDataReader reader, string fieldName)
		{
			return System.Convert.ToByte(reader[fieldName]);
		}

		/// <summary>
		/// Pobranie wartości varbinary z ADO
		/// </summary>
		/// <param name="reader">Reader rekordu z ADO</param>
		/// <param name="fieldName">Nazwa kolumny z ADO</param>
		/// <returns></returns>
		private static byte[] GetNullableBinary(SqlDataReader reader, string fieldName)
		{
			byte[] result = null;

			if (reader[fieldName] != DBNull.Value)
			{
				// A direct cast, so the column must be binary or varbinary.
				result = (byte[])reader[fieldName];
			}
			return result;
		}

		/// <summary>
		/// Reads a nullable double by unboxing, so the column must come back as a double (SQL
		/// float); a real column, which comes back as float, throws.
		/// </summary>
		private static double? GetNullableDouble(SqlDataReader reader, string fieldName)
		{
			double? result = null;

			if (reader[fieldName] != DBNull.Value)
			{
				result = (double?)reader[fieldName];
			}
			return result;
		}

		/// <summary>
		/// Dodaje parametr do zapytania ADO
		/// </summary>
		/// <param name="sqlComm">Zapytanie SQL</param>
		/// <param name="parameterName">Nazwa pola</param>
		/// <param name="type">Typ danych</param>
		/// <param name="value">Wartość</param>
		private static void AddNullableParameter(SqlCommand sqlComm, string parameterName, System.Data.SqlDbType type, object value)
		{
			// Marks the parameter as nullable and maps a C# null to DBNull.Value, so the statement
			// receives SQL NULL; with plain Add and Value = null, a text command would not send
			// the parameter at all.
			sqlComm.Parameters.Add(parameterName, type).IsNullable = true;
			if (value != null)
			{
				sqlComm.Parameters[parameterName].Value = value;
			}
			else
			{
				sqlComm.Parameters[parameterName].Value = DBNull.Value;
			}
		}

		/// <summary>
		/// Dodaje parametr do zapytania ADO
		/// </summary>
		/// <param name="sqlComm">Zapytanie SQL</param>
		/// <param name="parameterName">Nazwa pola</param>
		/// <param name="type">Typ danych</param>
		/// <param name="size">Rozmiar typu danych</param>
		private static void AddOutputParameter(SqlCommand sqlComm, string parameterName, System.Data.SqlDbType type, int size = 100)
		{
			// Creates an output parameter the caller reads after execution. Decimal gets precision
			// 18 and scale 5, so a value such as 1234.56789 fits and more decimals are rounded.
			// Variable-length strings get the given size, 100 by default; other types keep the
			// provider defaults.
			SqlParameter param = new SqlParameter(parameterName, type);

			param.Direction = ParameterDirection.Output;
			if (type == System.Data.SqlDbType.Decimal)
			{
				param.Precision = 18;
				param.Scale = 5;
			}
			else if (type == System.Data.SqlDbType.VarChar)
			{
				param.Size = size;
			}
			else if (type == System.Data.SqlDbType.NVarChar)
			{
				param.Size = size;
			}
			sqlComm.Parameters.Add(param);
		}

		/// <summary>
		/// methodName is filled by the compiler with the calling member's name. Without extra
		/// information the log line is "Method: message". With it, the line is the extra text, a
		/// newline and the method name, and the exception object carries the message.
		/// </summary>
		private static void LogError(Exception ex, [System.Runtime.CompilerServices.CallerMemberName] string methodName = "", string additionalInfo = "")
		{
			if (string.IsNullOrWhiteSpace(additionalInfo))
			{
				NLog.LogManager.GetCurrentClassLogger().Error(ex, methodName + ": " + ex.Message);
			}
			else
			{
				NLog.LogManager.GetCurrentClassLogger().Error(ex, additionalInfo + "\n" + methodName);
			}
		}

		#endregion
	}
}
